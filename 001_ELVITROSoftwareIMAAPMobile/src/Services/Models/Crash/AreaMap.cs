/*
 * Pairs a SkiaSharp path with a selection flag; the constructor sets both, and both can be changed
 * afterwards.
 */
using SkiaSharp;

namespace ELVITRO.Software.IMAAPMobile.Services.Models.Crash
{
    public class AreaMap
    {
        public SKPath Path { get; set; }

        public bool IsSelected { get; set; }

        public AreaMap(SKPath path, bool isSelected)
        {
            Path = path;
            IsSelected = isSelected;
        }
    }
}
