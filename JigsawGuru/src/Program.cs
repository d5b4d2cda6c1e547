/*
 * Sets the application names used by shared helpers, runs the game, and then disposes the logger.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FairyEngine;

namespace JigsawGuru
{
	static class Program
	{
		static void Main (string[] args)
		{
			try {
				ApplicationHelpers.ApplicationShortName = "JigsawGuru";
				ApplicationHelpers.ApplicationLongName = "Jigsaw Guru";
				using (JigsawGuru game = new JigsawGuru ()) {
					game.Run ();
				}
			} catch (Exception ex) {
				throw ex;
			}
			// Reached only after a normal exit, since the catch rethrows.
			MultiLogger.Instance.Dispose ();
		}
	}
}
