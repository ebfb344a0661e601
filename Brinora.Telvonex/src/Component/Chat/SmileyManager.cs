/*
 * The smileys a chat can insert, and the tag detector that draws their text tags as images in the
 * chat history. Each smiley's icon is its square slice of the "SMILEYS" strip; where the strip has
 * no such slice, a plain face is drawn instead. A tag's EndIdx is the index of its last character.
 */
using System;
using System.Collections;
using System.Drawing;

using Brinora.Telvonex.Smartui;

namespace Brinora.Telvonex.Component.Chat
{
    public class SmileyManager : ISmartDocLineTagDetector
    {
        private static readonly string[] TAGS = { ":)", ":(", ":D", ";)", ":P", ":O", ":|", ":S", ":$", ":@", "(H)", "(L)" };
        private const int ICON_SIZE = 12;

        private ArrayList fSmileys = new ArrayList();

        public ICollection Smileys
        {
            get { return fSmileys; }
        }

        public void LoadSmileys()
        {
            fSmileys.Clear();
            Image strip = ImageResources.INST.Get("SMILEYS");
            int size = strip.Height;
            for (int i = 0; i < TAGS.Length; i++)
            {
                Bitmap icon;
                if (size > 1 && (i + 1) * size <= strip.Width)
                {
                    icon = new Bitmap(size, size);
                    using (Graphics g = Graphics.FromImage(icon))
                        g.DrawImage(strip, new Rectangle(0, 0, size, size), new Rectangle(i * size, 0, size, size), GraphicsUnit.Pixel);
                }
                else
                {
                    icon = DrawFace(i);
                }
                fSmileys.Add(new Smiley(TAGS[i], icon));
            }
        }

        private static Bitmap DrawFace(int idx)
        {
            Bitmap icon = new Bitmap(ICON_SIZE, ICON_SIZE);
            using (Graphics g = Graphics.FromImage(icon))
            {
                g.Clear(Color.White);
                g.FillEllipse(Brushes.Gold, 0, 0, ICON_SIZE - 1, ICON_SIZE - 1);
                g.DrawEllipse(Pens.Black, 0, 0, ICON_SIZE - 1, ICON_SIZE - 1);
                g.FillRectangle(Brushes.Black, 3, 3, 2, 2);
                g.FillRectangle(Brushes.Black, 7, 3, 2, 2);
                // a frown for the sad and angry ones, a smile for the others
                if (idx == 1 || idx == 9) g.DrawArc(Pens.Black, 3, 7, 5, 4, 180, 180);
                else g.DrawArc(Pens.Black, 3, 4, 5, 4, 0, 180);
            }
            return icon;
        }

        public ISmartDocLineTag DetectTag(char[] text, int startIdx, int endIdx)
        {
            foreach (Smiley smiley in fSmileys)
            {
                string tag = smiley.Tag;
                if (startIdx + tag.Length - 1 > endIdx) continue;
                int i = 0;
                while (i < tag.Length && Char.ToUpper(text[startIdx + i]) == tag[i]) i++;
                if (i == tag.Length) return new SmartDocLineTag(startIdx, startIdx + tag.Length - 1, smiley.Icon);
            }
            return null;
        }

        public ISmartDocLineTag[] DetectTags(char[] text, int startIdx, int endIdx)
        {
            ArrayList tags = new ArrayList();
            for (int i = startIdx; i <= endIdx; i++)
            {
                ISmartDocLineTag tag = DetectTag(text, i, endIdx);
                if (tag != null)
                {
                    tags.Add(tag);
                    i = tag.EndIdx;
                }
            }
            return tags.Count == 0 ? SmartDocLineTag.EmptyTagArr : (ISmartDocLineTag[])tags.ToArray(typeof(ISmartDocLineTag));
        }
    }

    public class Smiley : ISmartListEntry
    {
        private string fTag;
        private Image fIcon;

        public Smiley(string tag, Image icon)
        {
            fTag = tag;
            fIcon = icon;
        }

        public string Tag
        {
            get { return fTag; }
        }

        public Image Icon
        {
            get { return fIcon; }
        }

        public Image SecondaryIcon
        {
            get { return Brinora.Telvonex.Resources.AbstractImageResources.EMPTY_IMAGE; }
        }

        public int NumOfTextLines
        {
            get { return 1; }
        }

        public string LineTextAt(int index)
        {
            return index == 0 ? fTag : "";
        }

        public Color LineForeColorAt(int index)
        {
            return Color.Black;
        }

        public string AdditionalInfoText
        {
            get { return ""; }
        }

        public Color AdditionalInfoForeColor
        {
            get { return Color.Black; }
        }

        public bool IsCheckable
        {
            get { return false; }
        }

        public int CompareTo(object obj)
        {
            Smiley other = obj as Smiley;
            return other == null ? -1 : String.CompareOrdinal(fTag, other.fTag);
        }
    }
}
