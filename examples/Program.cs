using System;
using System.Drawing;
using System.IO;
using DallaZo;

// Prints the line height of an RTF file's first line, laid out at a width and height: Example file.rtf 300 200
static class Program
{
    static void Main(string[] args)
    {
        int lineHeight = 0, internalLeading = 0, externalLeading = 0;
        double maxFontSize = 0;
        // Arguments are the RTF path, then the layout width and height; a missing or non-numeric
        // one throws before anything is measured.
        double percentage = QAPConverter.GetLineHeightPercentage(File.ReadAllText(args[0]), new Size(int.Parse(args[1]), int.Parse(args[2])),
            ref lineHeight, ref internalLeading, ref externalLeading, ref maxFontSize);
        Console.WriteLine("line height: {0:F1}% of the largest font", percentage);
        Console.WriteLine("line height: {0} px", lineHeight);
        // TotalLeading is read after the call, which sets it.
        Console.WriteLine("leading: internal {0}, external {1}, total {2} px", internalLeading, externalLeading, QAPConverter.TotalLeading);
        Console.WriteLine("largest font: {0:F1} px", maxFontSize);
    }
}
