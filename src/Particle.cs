/*
 * A falling, shrinking spark. Each update moves it by its velocity, adds gravity to vy, shrinks
 * its scale and flickers its colour between white and a reddish tone. Render draws it centred
 * through the tint effect using the clip's colour transform.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace Puzzwords
{
	public class Particle : MovieClip
	{
		public float vx, vy;
		float scale;
		Color color;
		Texture2D texture;
		int frame;

		public Texture2D Texture{
			get {
				if( texture == null )
					texture = Game1.Instance.Content.Load<Texture2D>("graphics/particle");
				return texture;
			}
		}
		public Particle(){
			vx = 0;
			vy = 0;
			scale = 0.66f;
			color = Color.White;
		}
		
		public override void Render(Vector2 offset)
		{
			Effect effect = Game1.Instance.tintEffect;

			SpriteBatch.End();
			effect.Parameters["Multiplier"].SetValue(colorTransform.multiplier);
			effect.Parameters["Offset"].SetValue(colorTransform.offset);
			SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, effect);

			SpriteBatch.Draw(Texture, Position+offset, new Rectangle(0, 0, Texture.Width, Texture.Height), color, 0, new Vector2(Texture.Width, Texture.Height)/2, scale, SpriteEffects.None, 0.1f);

			SpriteBatch.End();
			SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
		}
		public override void Update()
		{
			x += vx;
			y += vy;
			vy += 1.25f;
			// Starting from 0.66, the scale drops below zero after 53 updates, since 0.66 / 0.0125
			// = 52.8. At that point the particle flags itself for removal.
			scale -= 0.0125f;
			if (scale < 0) {
				delete = true;
				scale = 0;
			}
			Color start = Color.White;
			Color end = new Color(220, 100, 100);
			color = Color.Lerp(start, end, (float)(Math.Cos(frame/3.0)+1)/2);
			// Random.Next(3) adds 0, 1 or 2, so the cosine flicker advances irregularly.
			frame += Game1.Random.Next(3);
		}
	}
}
