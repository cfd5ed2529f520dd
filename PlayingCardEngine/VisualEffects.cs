/*
 * Animates a single alpha or scale value for one ScreenText effect. Setting Effect loads the
 * starting values, and each DoEffect call advances them by Speed. When the effect finishes it sets
 * Effect to EFFECT_NONE so ScreenText.DoEffects can drop it. A value of -1 in Alpha or Scale marks
 * the property that the effect does not drive.
 */
using Microsoft.Xna.Framework;

namespace PlayingCardEngine
{
    public class VisualEffects
    {
        private int _effect;

        public float Speed { get; set; }
        public float Alpha { get; set; }

        public float Scale { get; set; }

        public float GenericValue { get; set; }

        public int Effect
        {
            get => this._effect;
            // Setting Effect resets the start values, so GenericValue must be assigned afterwards
            // to override the end value, as AddEffect does. Setting EFFECT_NONE keeps the final
            // values.
            set
            {
                this._effect = value;
                switch (this._effect)
                {
                    case Engine.EFFECT_FADEIN:
                        this.Alpha = 0;
                        this.Scale = -1;
                        this.GenericValue = 1; // end value;
                        break;
                    case Engine.EFFECT_FADEOUT:
                        this.Alpha = 1;
                        this.Scale = -1;
                        this.GenericValue = 0; // end value;
                        break;
                    case Engine.EFFECT_FADEINFADEOUT:
                        this.Alpha = 0;
                        this.Scale = -1;
                        this.GenericValue = 0;
                        break;
                    case Engine.EFFECT_GROW:
                        this.Alpha = -1;
                        this.Scale = 0.5f;
                        this.GenericValue = 0;
                        break;
                    case Engine.EFFECT_GROWSHRINK:
                        this.Alpha = -1;
                        this.Scale = 1;
                        this.GenericValue = 0;
                        break;
                }
            }
        }

        public void DoEffect()
        {
            switch (this.Effect)
            {
                case Engine.EFFECT_FADEIN:
                    // Fade in: for example, Speed 0.1 starting from 0 reaches 1 after ten calls,
                    // which is half a second at ScreenTexts' 0.05-second tick.
                    this.Alpha = MathHelper.Clamp(this.Alpha += this.Speed, 0, 1);
                    if (this.Alpha >= this.GenericValue)
                        this.Effect = Engine.EFFECT_NONE;
                    break;
                case Engine.EFFECT_FADEOUT:
                    this.Alpha = MathHelper.Clamp(this.Alpha -= this.Speed, 0, 1);
                    if (this.Alpha <= this.GenericValue)
                        this.Effect = Engine.EFFECT_NONE;
                    break;
                case Engine.EFFECT_FADEINFADEOUT:
                    // GenericValue grows by Speed on each call and is added to Alpha, so the
                    // fade-in speeds up. Once GenericValue reaches 2, the FADEOUT setter resets
                    // Alpha to 1 and its end value to 0, and the text fades back out. With Speed
                    // 0.1 the switch comes after about 20 calls.
                    this.GenericValue += this.Speed;
                    this.Alpha = MathHelper.Clamp(this.Alpha += this.GenericValue, 0, 1);
                    if (this.GenericValue >= 2)
                        this.Effect = Engine.EFFECT_FADEOUT;
                    break;
                case Engine.EFFECT_GROW:
                    // Grow raises Scale from 0.5 to full size, clamped to the range 0.5 to 1.
                    this.Scale = MathHelper.Clamp(this.Scale += this.Speed, 0.5f, 1);
                    if (this.Scale >= 1)
                        this.Effect = Engine.EFFECT_NONE;
                    break;
                case Engine.EFFECT_GROWSHRINK:
                    // GenericValue acts as a fixed timer of 0.01 per call, so Scale grows for
                    // roughly the first four calls whatever Speed is, then shrinks back to 1 and
                    // the effect ends. For example, Speed 0.25 peaks near 2.
                    this.GenericValue += 0.01f;
                    if (this.GenericValue < 0.05f)
                        this.Scale = MathHelper.Clamp(this.Scale += this.Speed, 1f, 20);
                    else
                    {
                        this.Scale = MathHelper.Clamp(this.Scale -= this.Speed, 1f, 20);
                        if (this.Scale <= 1f)
                            this.Effect = Engine.EFFECT_NONE;
                    }
                    break;
            }
        }
    }
}
