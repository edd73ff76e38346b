// ContentGen: WelveRex build tooling. Reads the placeholder list (tools/placeholders.txt, whose
// header documents the format) and writes one blank asset per entry into a Content folder, in the
// .xnb layouts that MonoGame DesktopGL 3.8.1's content readers expect.
// Usage: ContentGen <list file> <Content folder>
// A file is rewritten only when its bytes change, so reruns are cheap.

using System.Text;

class Entry
{
	public string Kind, Name;
	public int Width, Height;
	public bool World;
	public List<string> Techniques = new(), Floats = new(), Textures = new();
}

static class Program
{
	const int SampleRate = 44100;

	static int Main(string[] args)
	{
		if (args.Length != 2)
		{
			Console.Error.WriteLine("usage: ContentGen <list file> <Content folder>");
			return 2;
		}
		List<Entry> entries;
		try
		{
			entries = Parse(args[0]);
		}
		catch (FormatException e)
		{
			Console.Error.WriteLine(e.Message);
			return 1;
		}

		int written = 0;
		foreach (Entry e in entries)
		{
			string file = Path.Combine(args[1], e.Name + ".xnb");
			written += Write(file, e.Kind switch
			{
				"Texture2D" => Texture(e.Width, e.Height),
				"SpriteFont" => SpriteFont(e.Width, e.Height),
				"SoundEffect" => SoundEffect(),
				"Song" => Song(Path.GetFileName(e.Name) + ".ogg"),
				_ => Effect(e),
			});
			if (e.Kind == "Song")
			{
				written += Write(Path.Combine(args[1], e.Name + ".ogg"), Silence());
			}
		}
		Console.WriteLine($"ContentGen: {entries.Count} placeholders in {args[1]}, {written} files written");
		return 0;
	}

	// Reads the list. Entries are merged by asset name, so a name may be listed again further down.
	static List<Entry> Parse(string listFile)
	{
		var list = new List<Entry>();
		var byName = new Dictionary<string, Entry>();
		Entry effect = null;
		string[] lines = File.ReadAllLines(listFile);
		for (int n = 0; n < lines.Length; n++)
		{
			string line = lines[n];
			int hash = line.IndexOf('#');
			if (hash >= 0)
			{
				line = line.Substring(0, hash);
			}
			string[] t = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if (t.Length == 0)
			{
				continue;
			}
			string where = $"{Path.GetFullPath(listFile)}({n + 1}): error: ";

			if (char.IsWhiteSpace(line[0]))
			{
				List<string> target = t[0] switch
				{
					"Technique" => effect?.Techniques,
					"Float4" => effect?.Floats,
					"Texture" => effect?.Textures,
					_ => throw new FormatException(where + "an indented line must start with Technique, Float4 or Texture"),
				};
				if (target == null)
				{
					throw new FormatException(where + "an indented line must follow an Effect line");
				}
				target.AddRange(t.Skip(1).Where(name => !target.Contains(name)));
				continue;
			}

			if (t.Length < 2 || t.Length > 3 || !new[] { "Texture2D", "SpriteFont", "SoundEffect", "Song", "Effect" }.Contains(t[0]))
			{
				throw new FormatException(where + "expected <Kind> <asset name> [option], Kind one of Texture2D SpriteFont SoundEffect Song Effect");
			}
			if (!byName.TryGetValue(t[1], out Entry e))
			{
				e = new Entry { Kind = t[0], Name = t[1], Width = t[0] == "SpriteFont" ? 8 : 1 };
				e.Height = e.Width;
				byName[t[1]] = e;
				list.Add(e);
			}
			else if (e.Kind != t[0])
			{
				throw new FormatException(where + $"{t[1]} is already listed as a {e.Kind}");
			}
			effect = e.Kind == "Effect" ? e : null;

			if (t.Length == 3)
			{
				string[] size = t[2].Split('x');
				if (e.Kind == "Effect" && (t[2] == "world" || t[2] == "screen"))
				{
					e.World = t[2] == "world";
				}
				else if ((e.Kind == "Texture2D" || e.Kind == "SpriteFont") && size.Length == 2
					&& int.TryParse(size[0], out int width) && int.TryParse(size[1], out int height) && width > 0 && height > 0)
				{
					e.Width = width;
					e.Height = height;
				}
				else
				{
					throw new FormatException(where + $"unexpected option {t[2]} for a {e.Kind}");
				}
			}
		}
		return list;
	}

	static int Write(string file, byte[] data)
	{
		var info = new FileInfo(file);
		if (info.Exists && info.Length == data.Length && File.ReadAllBytes(file).AsSpan().SequenceEqual(data))
		{
			return 0;
		}
		Directory.CreateDirectory(info.DirectoryName);
		File.WriteAllBytes(file, data);
		return 1;
	}

	// An .xnb: header, the type readers by name, no shared resources, then the asset read by reader 1.
	static byte[] Xnb(string[] readers, Action<BinaryWriter> asset)
	{
		var body = new MemoryStream();
		var w = new BinaryWriter(body);
		w.Write7BitEncodedInt(readers.Length);
		foreach (string reader in readers)
		{
			w.Write("Microsoft.Xna.Framework.Content." + reader);
			w.Write(0);
		}
		w.Write7BitEncodedInt(0);
		w.Write7BitEncodedInt(1);
		asset(w);

		var file = new MemoryStream();
		var f = new BinaryWriter(file);
		f.Write("XNBd"u8);          // 'd' = DesktopGL
		f.Write((byte)5);           // XNB version
		f.Write((byte)0);           // flags: uncompressed
		f.Write(10 + (int)body.Length);
		f.Write(body.ToArray());
		return file.ToArray();
	}

	// Texture2DReader: SurfaceFormat.Color, one mip level, transparent pixels.
	static void TextureData(BinaryWriter w, int width, int height)
	{
		w.Write(0);
		w.Write(width);
		w.Write(height);
		w.Write(1);
		w.Write(width * height * 4);
		w.Write(new byte[width * height * 4]);
	}

	static byte[] Texture(int width, int height)
	{
		return Xnb(new[] { "Texture2DReader" }, w => TextureData(w, width, height));
	}

	// SpriteFontReader: printable ASCII, every glyph a blank cell of width x height on one shared
	// cell-sized texture; LineSpacing = height, DefaultCharacter '?'.
	static byte[] SpriteFont(int width, int height)
	{
		string[] readers =
		{
			"SpriteFontReader", "Texture2DReader",
			"ListReader`1[[Microsoft.Xna.Framework.Rectangle]]", "RectangleReader",
			"ListReader`1[[System.Char]]", "CharReader",
			"ListReader`1[[Microsoft.Xna.Framework.Vector3]]", "Vector3Reader",
		};
		const int First = 32, Count = 127 - First;
		return Xnb(readers, w =>
		{
			w.Write7BitEncodedInt(2);
			TextureData(w, width, height);
			for (int list = 0; list < 2; list++)     // glyph bounds, then cropping
			{
				w.Write7BitEncodedInt(3);
				w.Write(Count);
				for (int i = 0; i < Count; i++)
				{
					w.Write(0); w.Write(0); w.Write(width); w.Write(height);
				}
			}
			w.Write7BitEncodedInt(5);
			w.Write(Count);
			for (int i = 0; i < Count; i++)
			{
				w.Write((char)(First + i));
			}
			w.Write(height);                            // LineSpacing
			w.Write(0f);                                // Spacing
			w.Write7BitEncodedInt(7);
			w.Write(Count);
			for (int i = 0; i < Count; i++)
			{
				w.Write(0f); w.Write((float)width); w.Write(0f);   // left bearing, width, right bearing
			}
			w.Write(true);
			w.Write('?');
		});
	}

	// SoundEffectReader: WAVEFORMATEX for PCM 16-bit mono, then 0.05 s of silence.
	static byte[] SoundEffect()
	{
		int samples = SampleRate / 20;
		return Xnb(new[] { "SoundEffectReader" }, w =>
		{
			w.Write(18);
			w.Write((short)1); w.Write((short)1); w.Write(SampleRate); w.Write(SampleRate * 2);
			w.Write((short)2); w.Write((short)16); w.Write((short)0);
			w.Write(samples * 2);
			w.Write(new byte[samples * 2]);
			w.Write(0);                                 // loop start
			w.Write(samples);                           // loop length
			w.Write(samples * 1000 / SampleRate);       // duration in ms
		});
	}

	// SongReader: the audio file's path relative to the .xnb, then the duration (an Int32 object).
	static byte[] Song(string oggName)
	{
		return Xnb(new[] { "SongReader", "Int32Reader" }, w =>
		{
			w.Write(oggName);
			w.Write7BitEncodedInt(2);
			w.Write(1000);
		});
	}

	// One second of silent Ogg Vorbis (mono, 44100 Hz), made once with oggenc.
	static byte[] Silence()
	{
		using Stream s = typeof(Program).Assembly.GetManifestResourceStream("Silence.ogg");
		var m = new MemoryStream();
		s.CopyTo(m);
		return m.ToArray();
	}

	// Pass-through GLSL for SpriteBatch vertices (position in pixels, color, texcoord). The vertex
	// shader maps pixels to clip space over ViewportSize, after subtracting ViewportPos for "world"
	// effects, and ends with the posFixup lines every MonoGame GL vertex shader has.
	const string VertexShader = @"#ifdef GL_ES
precision highp float;
precision mediump int;
#endif

uniform vec4 vs_uniforms_vec4[N];
uniform vec4 posFixup;
attribute vec4 vs_v0;
attribute vec4 vs_v1;
attribute vec4 vs_v2;
varying vec4 vFrontColor;
varying vec4 vTexCoord0;

void main()
{
	vec2 p = (vs_v0.xy OFFSET) / vs_uniforms_vec4[0].xy;
	gl_Position = vec4(p.x * 2.0 - 1.0, 1.0 - p.y * 2.0, vs_v0.z, 1.0);
	vFrontColor = vs_v1;
	vTexCoord0 = vs_v2;
	gl_Position.y = gl_Position.y * posFixup.y;
	gl_Position.xy += posFixup.zw * gl_Position.ww;
	gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;
}
";

	// Samples texture unit 0 times the vertex color. ps_s0 is deliberately not listed as an MGFX
	// sampler, so EffectPass.Apply never replaces Textures[0] from a parameter: unit 0 keeps
	// whatever SpriteBatch or the drawing code bound there.
	const string PixelShader = @"#ifdef GL_ES
precision mediump float;
precision mediump int;
#endif

uniform sampler2D ps_s0;
varying vec4 vFrontColor;
varying vec4 vTexCoord0;

void main()
{
	gl_FragColor = texture2D(ps_s0, vTexCoord0.xy) * vFrontColor;
}
";

	// EffectReader: the size, then MonoGame's MGFX (version 10, profile 0 = OpenGL). Every
	// technique has one pass with the two shaders above and no render states. Float4 parameters
	// are float4 vectors (SetValue of float, Vector2, Vector3 and Vector4 all fit), Texture
	// parameters are Texture2D objects.
	static byte[] Effect(Entry e)
	{
		var floats = e.Floats.Where(name => !e.Textures.Contains(name)).ToList();
		var uniforms = e.World ? new[] { "ViewportSize", "ViewportPos" } : new[] { "ViewportSize" };
		floats.AddRange(uniforms.Where(u => !floats.Contains(u)));
		var parameters = floats.Concat(e.Textures.Where(name => !floats.Contains(name))).ToList();

		var body = new MemoryStream();
		var w = new BinaryWriter(body);
		w.Write(1);                                     // constant buffers
		w.Write("vs_uniforms_vec4");
		w.Write((short)(16 * uniforms.Length));
		w.Write(uniforms.Length);
		for (int i = 0; i < uniforms.Length; i++)
		{
			w.Write(parameters.IndexOf(uniforms[i]));
			w.Write((ushort)(16 * i));
		}

		w.Write(2);                                     // shaders
		string vs = VertexShader.Replace("[N]", $"[{uniforms.Length}]")
			.Replace(" OFFSET", e.World ? " - vs_uniforms_vec4[1].xy" : "");
		WriteShader(w, true, vs);
		w.Write((byte)1);                               // constant buffer 0
		w.Write((byte)0);
		w.Write((byte)3);                               // attributes: name, usage, index, location
		string[] attributes = { "vs_v0", "vs_v1", "vs_v2" };  // Position, Color, TextureCoordinate
		for (int i = 0; i < 3; i++)
		{
			w.Write(attributes[i]); w.Write((byte)i); w.Write((byte)0); w.Write((short)0);
		}
		WriteShader(w, false, PixelShader);
		w.Write((byte)0);                               // constant buffers
		w.Write((byte)0);                               // attributes

		w.Write(parameters.Count);
		foreach (string name in parameters)
		{
			bool texture = !floats.Contains(name);
			w.Write((byte)(texture ? 3 : 1));           // class: Object / Vector
			w.Write((byte)(texture ? 7 : 3));           // type: Texture2D / Single
			w.Write(name);
			w.Write("");                                // semantic
			w.Write(0);                                 // annotations
			w.Write((byte)(texture ? 0 : 1));           // rows
			w.Write((byte)(texture ? 0 : 4));           // columns
			w.Write(0);                                 // elements
			w.Write(0);                                 // struct members
			if (!texture)
			{
				// ViewportSize starts at the game's 480 x 270 so a draw before it is set still lands.
				w.Write(name == "ViewportSize" ? 480f : 0f);
				w.Write(name == "ViewportSize" ? 270f : 0f);
				w.Write(0f);
				w.Write(0f);
			}
		}

		w.Write(e.Techniques.Count);
		foreach (string technique in e.Techniques)
		{
			w.Write(technique);
			w.Write(0);                                 // annotations
			w.Write(1);                                 // passes
			w.Write("P0");
			w.Write(0);                                 // annotations
			w.Write(0);                                 // vertex shader
			w.Write(1);                                 // pixel shader
			w.Write(false); w.Write(false); w.Write(false);   // blend, depth-stencil, rasterizer states
		}
		w.Write("MGFX"u8);

		byte[] code = body.ToArray();
		uint key = 2166136261;                          // FNV-1a: the device caches effects by this key
		foreach (byte b in code)
		{
			key = (key ^ b) * 16777619;
		}
		var mgfx = new MemoryStream();
		var m = new BinaryWriter(mgfx);
		m.Write("MGFX"u8);
		m.Write((byte)10);
		m.Write((byte)0);
		m.Write(key);
		m.Write(code);
		return Xnb(new[] { "EffectReader" }, x =>
		{
			x.Write((int)mgfx.Length);
			x.Write(mgfx.ToArray());
		});
	}

	// A shader record up to its sampler list (always empty here).
	static void WriteShader(BinaryWriter w, bool vertex, string glsl)
	{
		byte[] code = Encoding.ASCII.GetBytes(glsl);
		w.Write(vertex);
		w.Write(code.Length);
		w.Write(code);
		w.Write((byte)0);
	}
}
