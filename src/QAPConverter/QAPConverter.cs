using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;


namespace DallaZo
{
    public class QAPConverter
    {
        [DllImport("Gdi32.dll")]
        public static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj);

        [DllImport("Gdi32.dll", SetLastError = true)]
        public static extern bool DeleteObject(IntPtr hObject);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        [Serializable]
        public struct TEXTMETRIC
        {
            public int tmHeight;
            public int tmAscent;
            public int tmDescent;
            public int tmInternalLeading;
            public int tmExternalLeading;
            public int tmAveCharWidth;
            public int tmMaxCharWidth;
            public int tmWeight;
            public int tmOverhang;
            public int tmDigitizedAspectX;
            public int tmDigitizedAspectY;
            public char tmFirstChar;
            public char tmLastChar;
            public char tmDefaultChar;
            public char tmBreakChar;
            public byte tmItalic;
            public byte tmUnderlined;
            public byte tmStruckOut;
            public byte tmPitchAndFamily;
            public byte tmCharSet;
        }

        [DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
        public static extern bool GetTextMetrics(IntPtr hdc, out TEXTMETRIC lptm);

        private static double lineHeightPercentage = 0;
        private static int internalLeading = 0;
        private static int externalLeading = 0;
        private static double maxFontSize = 0;
        private static int lineHeight = 0;

        private static Rectangle contentRect;


        /// <summary> 
        /// The height of the first line of text, returned as a percentage
        /// of the largest font size (in pixels) found in the RTF.
        /// </summary>

        public static double LineHeightPercentage
        {
            get { return lineHeightPercentage; }
            set { lineHeightPercentage = value; }
        }

        public static int InternalLeading
        {
            get { return internalLeading; }
            set { internalLeading = value; }
        }

        public static int ExternalLeading
        {
            get { return externalLeading; }
            set { externalLeading = value; }
        }

        public static int TotalLeading
        {
            get
            {
                return internalLeading + externalLeading;
            }
        }

        public static double MaxFontSize
        {
            get { return maxFontSize; }
            set { maxFontSize = value; }
        }

        public static int LineHeight
        {
            get { return lineHeight; }
            set { lineHeight = value; }
        }

        public static double GetLineHeightPercentage(string rtf, Size size, ref int lineHeight, ref int internalLeading, ref int externalLeading, ref double maxFontSize)
        {

            List<int> lines = GetLineHeights(rtf, size, ref internalLeading, ref externalLeading);

            double fmax = GetMaxTokenValueInString(rtf, @"\fs");
            fmax = fmax / 2;
            fmax = fmax * 1.3333333333333333;
            maxFontSize = fmax;

            // The list always holds at least one entry, because the final line's height is always
            // appended, so index 0 exists even for empty text.
            lineHeight = lines[0];
            double percentageForSingleLine = lineHeight / fmax * 100;

            lineHeightPercentage = percentageForSingleLine;
            QAPConverter.internalLeading = internalLeading;
            QAPConverter.externalLeading = externalLeading;
            QAPConverter.maxFontSize = maxFontSize;
            QAPConverter.lineHeight = lineHeight;
            
            return percentageForSingleLine;
        }

        private static List<int> GetLineHeights(string rtf, Size size, ref int internalLeading, ref int externalLeading)
        {
            using (RichTextBox rtbCopy = CreateTextControl(rtf))
            {
                // The given size sets the wrapping width, which decides where lines break and
                // therefore how many heights are measured.
                rtbCopy.Bounds = new Rectangle(new Point(0, 0), size);

                List<int> list = GetLineHeights(rtbCopy);

                // With the caret at the start, SelectionFont is the font of the first character,
                // and the leading values are taken from it.
                rtbCopy.SelectionStart = 0;
                rtbCopy.SelectionLength = 0;
                using(Font font = rtbCopy.SelectionFont)
                {
                    using(Graphics graphics = rtbCopy.CreateGraphics())
                    {
                        TEXTMETRIC tmLead = GetTextMetrics(graphics, font);
                        internalLeading = tmLead.tmInternalLeading;
                        externalLeading = tmLead.tmExternalLeading;
                    }
                }

                return list;
            }
        }

        public static RichTextBox CreateTextControl(string rtf)
        {
            RichTextBox rtbCopy = new RichTextBox();
            InitRichTextBoxProperties(rtbCopy);
            rtbCopy.BorderStyle = BorderStyle.None;
            // The window handle must exist before text is loaded, so that positions and resize
            // events reflect real layout.
            rtbCopy.CreateControl();
            // The handler is attached before Rtf is assigned so that the resize caused by loading
            // the text updates contentRect.
            rtbCopy.ContentsResized += new System.Windows.Forms.ContentsResizedEventHandler(textControl_ContentsResized);
            rtbCopy.Rtf = rtf;
            return rtbCopy;
        }

        private static void textControl_ContentsResized(object sender,
                                             ContentsResizedEventArgs e)
        {

            contentRect = e.NewRectangle;
        }

        private static void InitRichTextBoxProperties(RichTextBox rtbCopy)
        {
            rtbCopy.ScrollBars = RichTextBoxScrollBars.None;
            rtbCopy.AutoSize = true;
            rtbCopy.DetectUrls = false;
        }

        private static List<int> GetLineHeights(RichTextBox rtb)
        {
            List<int> result = new List<int>();
            if (rtb == null)
            {
                return result;
            }

            int charIndex = 0;
            int prevY = 0;
            foreach (String line in rtb.Lines)
            {
                rtb.SelectionStart = charIndex;
                rtb.SelectionLength = line.Length;
                int y = rtb.GetPositionFromCharIndex(charIndex).Y;
                if (charIndex > 0)
                {
                    // Each height is the vertical distance between the starts of two consecutive
                    // lines, so the entry for a line is added while visiting the line after it.
                    result.Add(y - prevY);
                }
                prevY = y;
                // RichTextBox separates lines with a single '\n', so adding 1 moves to the first
                // character of the next line.
                charIndex += line.Length + 1;
            }
            // The last line has no following line to measure against, so its height comes from the
            // content height reported by the most recent ContentsResized event.
            result.Add(contentRect.Height - prevY);
            return result;
        }

        public static int GetMaxTokenValueInString(string rtfData, string token)
        {
            // Token values above this limit are capped
            int maxInt = 3276;
            // Starting at 0 means negative values never win, and text without the token returns 0.
            int maxTokenValue = 0;

            // RTF tokens are escaped with a backlash ("\")
            int indexOfFirstCharOfToken = rtfData.IndexOf(token);

            // While we have more tokens in the text data
            while (indexOfFirstCharOfToken != -1)
            {
                // Index of first char of digits is just past the token
                int indexOfFirstCharOfDigits = indexOfFirstCharOfToken + token.Length;

                char[] terminatorChars = " \\{".ToCharArray();

                // Find next whitespace/terminator char, starting after the token position (looking for end of string of digits
                int indexOfFirstCharPastDigits = rtfData.IndexOfAny(terminatorChars, indexOfFirstCharOfDigits);
                if (indexOfFirstCharPastDigits == -1)
                {
                    indexOfFirstCharPastDigits = rtfData.Length;
                }

                // Extract the substring of digits. (We could use regex or assume that all chars between the 
                // first digit and the first terminator char are digits (there should only ever be digits following
                // the token we care about, so it may not be necessary to test the values of each character.
                string digitStr = rtfData.Substring(indexOfFirstCharOfDigits, indexOfFirstCharPastDigits-indexOfFirstCharOfDigits);

                if (digitStr.Length > 0)
                {
                    // If what we think is a string of digits is really a string of digits don't try to convert
                    // a null string or a non-digit string (parse exception!)
                    if (char.IsDigit(digitStr[0]) || digitStr[0] == '-')
                    {
                        try
                        {
                            // Convert the string to an integer value
                            int digitsAsInt = Convert.ToInt32(digitStr);
                            // Limit the integer value to the cap
                            if (digitsAsInt > maxInt)
                            {
                                digitsAsInt = maxInt;
                            }
                            // We only care about the max value of the token in the RTF.
                            if (digitsAsInt > maxTokenValue)
                            {
                                maxTokenValue = digitsAsInt;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }


                // Move to next digit token.
                indexOfFirstCharPastDigits = indexOfFirstCharOfDigits + digitStr.Length;
                // The search resumes past the digits, which always lies beyond the current match,
                // so the loop advances.
                indexOfFirstCharOfToken = rtfData.IndexOf(token, indexOfFirstCharPastDigits);
            }
            return maxTokenValue;
        }




        public static TEXTMETRIC GetTextMetrics(Graphics graphics, Font font)
        {
            TEXTMETRIC tm;

            IntPtr hDc = graphics.GetHdc();
            IntPtr hFont = font.ToHfont();
            try
            {
                IntPtr tempFontObject = SelectObject(hDc, hFont);
                GetTextMetrics(hDc,
                              out tm);
                // The previous object is selected back in before hFont is deleted, because GDI
                // does not delete a font that is still selected into a DC.
                SelectObject(hDc, tempFontObject);
            }
            finally
            {
                DeleteObject(hFont);
                graphics.ReleaseHdc(hDc);
            }
            return tm;
        }
        
    }
}
