using System.Xml.Serialization;

namespace WelveRex
{
	/// <summary>
	/// Specifies the mapping linking a particular game action with a 
	/// controller button.
	/// </summary>
	/// <remarks>
	/// Exists because the supported actions in the game don't have a
	/// one-to-one mapping with controller buttons.
	/// </remarks>
	public class THButtonMapping
	{
		/// <summary>
		/// Parameter-less constructor: refrain from using.
		/// </summary>
		/// <remarks>
		/// Has to exist in order to enable Xml serialization/deserialization.
		/// </remarks>
		public THButtonMapping()
		{
		}
		
		/// <summary>
		/// Creates a mapping from the given controller button to the given action.
		/// </summary>
		/// <param name="button">The controller button</param>
		/// <param name="action">The action to perform</param>
		public THButtonMapping(Microsoft.Xna.Framework.Input.Buttons button, THInputActions action)
		{
			// Nothing here stops two mappings from sharing a button or an action.
			this.mButton = button;
			this.mAction = action;
		}
		
		/// <summary>
		/// The action which should be executed.
		/// </summary>
		public THInputActions mAction;

		/// <summary>
		/// The controller button which should be pressed.
		/// </summary>
		public Microsoft.Xna.Framework.Input.Buttons mButton;
	}
	
	/// <summary>
	/// Defines input/gameplay effect mapping for a key on the keyboard.
	/// </summary>
	public class THKeyMapping
	{
		/// <summary>
		/// Default constructor; don't use this.
		/// </summary>
		public THKeyMapping()
		{
		}
		
		/// <summary>
		/// Creates a new key mapping linking the given key and action.
		/// </summary>
		/// <param name="Key">A keyboard key to map.</param>
		/// <param name="action">The action to map to the key.</param>
		public THKeyMapping(Microsoft.Xna.Framework.Input.Keys Key, THInputActions action)
		{
			// mKey and mAction are public fields, which XmlSerializer writes as elements named
			// after them. Renaming either makes existing files load that field with its default
			// value.
			this.mKey = Key;
			this.mAction = action;
		}
		
		/// <summary>
		/// The keystroke which should generate the action.
		/// </summary>
		public Microsoft.Xna.Framework.Input.Keys mKey;
		
		/// <summary>
		/// The action whcih should be generated.
		/// </summary>
		public THInputActions mAction;
	}
}
