/*
 * Checks QAPConverter against small RTF strings. It covers finding the largest number after a
 * control word, reading GDI text metrics, measuring the first line against the largest font, and
 * building the RTF text box. The line-height test also checks that each ref output matches the
 * static property of the same name.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DallaZo;
using Xunit;

public class QAPConverterTests
{
    [Fact]
    public void MaxTokenValuePassesOverWordsWithoutNumbersAndCapsLargeValues()
    {
        // \fswiss matches the \fs prefix but has no digits, so it is passed over, and 48 is the
        // largest of 24, 48 and 36.
        Assert.Equal(48, QAPConverter.GetMaxTokenValueInString(@"{\rtf1{\fonttbl{\f0\fswiss Arial;}}\fs24 a\fs48 b\fs36 c}", @"\fs"));
        // A value of 5000 comes back as 3276.
        Assert.Equal(3276, QAPConverter.GetMaxTokenValueInString(@"{\rtf1\fs24 a\fs5000 b}", @"\fs"));
        // A number too large to parse drops out, so 24 stays the maximum.
        Assert.Equal(24, QAPConverter.GetMaxTokenValueInString(@"{\rtf1\fs24 a\fs99999999999 b}", @"\fs"));
        Assert.Equal(48, QAPConverter.GetMaxTokenValueInString(@"\fs24 a\fs48", @"\fs"));
        Assert.Equal(12, QAPConverter.GetMaxTokenValueInString(@"{\f0 a\f12 b}", @"\f"));
    }

    [Fact]
    public void TextMetricsGiveTheFontsEmHeight()
    {
        using (RichTextBox rtb = new RichTextBox())
        using (Font small = new Font(FontFamily.GenericSansSerif, 12))
        using (Font large = new Font(FontFamily.GenericSansSerif, 24))
        {
            Graphics graphics = rtb.CreateGraphics();
            QAPConverter.TEXTMETRIC tmSmall = QAPConverter.GetTextMetrics(graphics, small);
            QAPConverter.TEXTMETRIC tmLarge = QAPConverter.GetTextMetrics(graphics, large);
            // Em height is tmHeight minus internal leading, so at 96 dpi a 12 pt font gives 12 *
            // 96 / 72 = 16 px.
            Assert.Equal(Math.Round(small.SizeInPoints * graphics.DpiY / 72), tmSmall.tmHeight - tmSmall.tmInternalLeading);
            Assert.True(tmLarge.tmHeight > tmSmall.tmHeight);
            graphics.Dispose();
        }
    }

    [Fact]
    public void LineHeightPercentageMeasuresTheFirstLineAgainstTheLargestFont()
    {
        int lineHeight = 0, internalLeading = 0, externalLeading = 0;
        double maxFontSize = 0;
        double percentage = QAPConverter.GetLineHeightPercentage(@"{\rtf1\ansi{\fonttbl{\f0 Arial;}}\f0\fs24 small\par\fs48 large\par}", new Size(300, 200),
            ref lineHeight, ref internalLeading, ref externalLeading, ref maxFontSize);
        // \fs48 is in half-points, so it means 24 pt, and 24 * 96 / 72 gives the expected 32 px at
        // 96 dpi.
        Assert.Equal(32, maxFontSize, 6);
        Assert.True(lineHeight > 0);
        Assert.Equal(lineHeight / maxFontSize * 100, percentage, 6);
        // The first line uses the 12 pt font, so it stays below the 24 pt maximum.
        Assert.True(percentage < 100);
        Assert.Equal(new object[] { percentage, lineHeight, internalLeading, externalLeading, maxFontSize, internalLeading + externalLeading },
            new object[] { QAPConverter.LineHeightPercentage, QAPConverter.LineHeight, QAPConverter.InternalLeading, QAPConverter.ExternalLeading, QAPConverter.MaxFontSize, QAPConverter.TotalLeading });
    }

    [Fact]
    public void TextControlKeepsTheRtfAndItsFormatting()
    {
        using (RichTextBox rtb = QAPConverter.CreateTextControl(@"{\rtf1\ansi{\fonttbl{\f0 Arial;}}\f0\fs48 Hello\par}"))
        {
            // An empty selection at the start makes SelectionFont report the first character's
            // font.
            rtb.SelectionStart = 0;
            rtb.SelectionLength = 0;
            Assert.Equal("Hello", rtb.Text.TrimEnd());
            Assert.Equal(24, rtb.SelectionFont.SizeInPoints);
            Assert.Equal(BorderStyle.None, rtb.BorderStyle);
        }
    }
}
