// Replacement for MediaToolkit's model classes: only the members that SelraRen calls.
using System;

namespace MediaToolkit.Model
{
    public class MediaFile
    {
        public string Filename { get; set; }
        public Metadata Metadata { get; set; }
    }

    public class Metadata
    {
        public TimeSpan Duration { get; set; }
    }
}
