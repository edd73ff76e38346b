/*
 * Holds one object loaded from a map: its type, name, placement data, string properties and
 * optional point, mesh, polyline and polygon geometry. Property and point lookups return a default
 * value for an absent key instead of throwing, and SetProperty adds or overwrites. The constructor
 * leaves every geometry collection null, so a loader must fill any it needs before they are read.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace WelveRex
{
	//========================================================================================================================
	// THMapObject:  represents a single object as loaded from a map
	//========================================================================================================================
	public class THMapObject
	{
		//******************************************************************************
		//* MEMBERS
		//******************************************************************************
		public THMapObjectType mType;
		public string mName;
		public THMapObjectData mObjectData;
		/// <summary>
		/// Always created by the constructor, so the property methods can be called on any new
		/// object.
		/// </summary>
		public Dictionary<string, string> mProperties;
		/// <summary>
		/// Starts null, and GetPoint calls ContainsKey on it, so it must be assigned before
		/// GetPoint is used.
		/// </summary>
		public Dictionary<string, THPointF> mPoints;
		public Dictionary<string, THVertex[]> mMeshVertices;
		public int[] mMeshIndices;
		public int mMeshTriangleCount;
		public List<THPointF> mPolyLines;
		public List<THPointF> mPolygon;

		//******************************************************************************
		//* CONSTRUCTOR.  Set defaults
		//******************************************************************************
		public THMapObject()
		{
			mType = THMapObjectType.None;
			mName = THConstants.EMPTY_STRING;
			mObjectData = new THMapObjectData();
			mProperties = new Dictionary<string, string>();
			mPoints = null;
			mMeshVertices = null;
			mMeshIndices = null;
			mMeshTriangleCount = 0;
			mPolyLines = null;
			mPolygon = null;
		}

		//******************************************************************************
		//* GETPROPERTY
		//******************************************************************************
		public string GetProperty( string iProperty )
		{
			// A missing key yields THConstants.EMPTY_STRING, so callers can compare the result
			// without checking for the key first.
			if( !mProperties.ContainsKey( iProperty ) )
				return THConstants.EMPTY_STRING;

			return mProperties[ iProperty ];
		}

		//******************************************************************************
		//* SETPROPERTY
		//******************************************************************************
		public void SetProperty( string iProperty, string iValue )
		{
			// Adds the key on first use and overwrites it afterwards, so a key is never
			// duplicated.
			if( !mProperties.ContainsKey( iProperty ) )
				mProperties.Add( iProperty, iValue );
			else
				mProperties[ iProperty ] = iValue;
		}

		//******************************************************************************
		//* GETPOINT
		//******************************************************************************
		public THPointF GetPoint( string iProperty )
		{
			// A missing key returns a new THPointF rather than throwing.
			if( !mPoints.ContainsKey( iProperty ) )
				return new THPointF();

			return mPoints[ iProperty ];
		}
	}
}
