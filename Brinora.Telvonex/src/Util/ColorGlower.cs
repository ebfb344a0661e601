/*
 * Produces a sequence of colors derived from one base color, one color per call to getNextGlow. A
 * static table built once holds 13 rows, each mapping a channel value 0–255 to a shifted and
 * clamped value. The current step selects which row is applied. The constructor chooses the
 * starting step and direction from the mode. SWING bounces between the first and last rows
 * indefinitely; FADEIN walks down and FADEOUT walks up, and after that both return the base color
 * unchanged.
 */
namespace Brinora.Telvonex.Util
{
	using System;
    using System.Drawing;

    /// <summary>
    /// Zooms color in a smooth way.
    /// </summary>
    public class ColorGlower
    {
        
        /// <summary>Incremental delta</summary>
        private const int DELTA_INC = 1;

        /// <summary>Decremental delta</summary>
        private const int DELTA_DEC = -1;

        /// <summary>Brightness max</summary>
		private const int BRIGHTNESS_MAX =  158;
        
        /// <summary>Brightness min</summary>
        private const int BRIGHTNESS_MIN = 30;

        /// <summary>Interval</summary>
        private const int INTERVAL = 10;

        /// <summary>Color look up table, one row per glow step</summary>
        private static byte[][] fColorTable;

        /// <summary>Original color</summary>
        private Color fClrOri;

        /// <summary>Current glow color</summary>
        private Color fClrGlow;

        /// <summary>Step delta</summary>
        private int fDelta;

        /// <summary>Current step</summary>
        private int fCurStep;

        /// <summary>Glow mode</summary>
        private Mode fMode;

        /* We'll shortcut the glow-color pair in a table. */
        static ColorGlower()
        {
            int colorDelta = 0;

            /* Preload the required color look up table */
            int table_size = 13;

            fColorTable = new byte[table_size][];

            int delta = INTERVAL;
            // Each row raises the offset by INTERVAL; row 0 starts at 10, which is below
            // BRIGHTNESS_MIN and is raised to 30, so the 13 rows get offsets 30, 40, and so on up
            // to 150.
            for (int i = 0; i < table_size; ++i)
            {
                fColorTable[i] = new byte[256];
                colorDelta += delta;
                if (colorDelta > BRIGHTNESS_MAX)
                {
                    delta = 0 - INTERVAL;
                    colorDelta = BRIGHTNESS_MAX;
                }
                else if (colorDelta < BRIGHTNESS_MIN)
                {
                    delta = INTERVAL;
                    colorDelta = BRIGHTNESS_MIN;
                }

                for (int j = 0; j < 256; ++j)
                {
                    // Each entry is j - 128 + offset clamped to 0..255; for example, row 0 maps
                    // 200 to 102 and 0 to 0, while row 12 maps 200 to 222.
                    fColorTable[i][j] =
                        (byte)Math.Max(0, Math.Min(255, j - 128 + colorDelta));
                }
            }
        }

        public ColorGlower(System.Drawing.Color color, Mode glowMode)
        {
            // The defaults set by reset are overwritten below; only the mode decides the starting
            // step and direction.
            reset();

            fClrOri = color;
            fMode = glowMode;

            if (glowMode == Mode.SWING)
            {
                fCurStep = 0;
                fDelta = DELTA_INC;
                fClrGlow = fClrOri;
            }
            else if (glowMode == Mode.FADEIN)
            {
                fCurStep = fColorTable.Length - 1;
                fDelta = DELTA_DEC;
                // FromArgb with a single int takes alpha from the top byte, so this is white with
                // alpha 0 until the first getNextGlow call replaces it.
                fClrGlow = Color.FromArgb(0xFFFFFF);
            }
            else if (glowMode == Mode.FADEOUT)
            {
                fCurStep = 0;
                fDelta = DELTA_INC;
                fClrGlow = fClrOri;
            }
        }

        /// <summary>
        /// Leaves fMode unchanged and sets the base color to transparent white, so calling it after
        /// construction changes the base that getNextGlow reads.
        /// </summary>
        public void reset()
        {
            this.fCurStep = 0;
            this.fDelta = DELTA_INC;
            this.fClrOri = Color.FromArgb(0xFFFFFF);
            this.fClrGlow = fClrOri;
        }

        public System.Drawing.Color getOriginal()
        {
            return fClrOri;
        }

        public enum Mode
        {
            /// <summary>Mode to keep glow</summary>
            SWING = 0,
        
            /// <summary>Mode to fade in</summary>
            FADEIN = 1,

            /// <summary>Mode to fade out</summary>
            FADEOUT = 2
        }

        public System.Drawing.Color getNextGlow()
        {
            // FADEIN ends once the step reaches 0, and FADEOUT ends once it reaches the last row;
            // from then on the base color is returned, so FADEIN never applies row 0 and FADEOUT
            // never applies the last row.
            if (fMode == Mode.FADEIN && this.fCurStep == 0 || fMode == Mode.FADEOUT && this.fCurStep == fColorTable.Length - 1)
                return fClrOri;

            int r = fClrOri.R;
            int g = fClrOri.G;
            int b = fClrOri.B;

            // Each channel is looked up independently in the current row; the three-argument
            // FromArgb gives an opaque color, so the base alpha is dropped.
            r = fColorTable[this.fCurStep][r];
            g = fColorTable[this.fCurStep][g];
            b = fColorTable[this.fCurStep][b];
            this.fClrGlow = Color.FromArgb(r, g, b);

            // The step moves only after the color is built; on overrun it is clamped and the
            // direction flips, so in SWING each end row is used twice in a row, as in 11, 12, 12,
            // 11.
            fCurStep += fDelta;
            if (fCurStep >= fColorTable.Length)
            {
                fDelta = DELTA_DEC;
                fCurStep = fColorTable.Length - 1;
            }
            else if (fCurStep < 0)
            {
                fDelta = DELTA_INC;
                fCurStep = 0;
            }

            return this.fClrGlow;
        }
    }
}
