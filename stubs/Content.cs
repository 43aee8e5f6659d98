// Stand-in for XNA Framework 3.1 content: loads a SpriteFont from the font description
// (.spritefont: FontName, Size) that the asset names, as System.Drawing measures it.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Xml;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content
{
	public class ContentManager : IDisposable
	{
		private readonly List<Font> fonts = new List<Font>();

		public ContentManager(IServiceProvider serviceProvider) { }

		/// <summary>Loads an asset, named from the program's folder, with either kind of path separator.</summary>
		public T Load<T>(string assetName)
		{
			// Only SpriteFont loads; XNA loads compiled .xnb assets of any type.
			if (typeof(T) != typeof(SpriteFont))
				throw new NotSupportedException(typeof(T).Name);
			string lPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
				assetName.Replace('\\', Path.DirectorySeparatorChar) + ".spritefont");
			XmlDocument lDocument = new XmlDocument();
			lDocument.Load(lPath);
			Font lFont = new Font(lDocument.SelectSingleNode("//FontName").InnerText,
				float.Parse(lDocument.SelectSingleNode("//Size").InnerText, System.Globalization.CultureInfo.InvariantCulture));
			fonts.Add(lFont);
			return (T)(object)new SpriteFont(lFont);
		}

		/// <summary>Unloads what was loaded: releases the fonts.</summary>
		public void Dispose()
		{
			foreach (Font lFont in fonts)
				lFont.Dispose();
		}
	}
}
