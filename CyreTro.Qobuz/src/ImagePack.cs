/*
 * Set of image strings for one album or artist, one per size or view, filled from the nested image
 * object; any key absent from the response stays null.
 */
using System;
using CyreTro.MediaEndpoint.Support;

namespace CyreTro.Qobuz
{
    internal class ImagePack : IImagePack
    {
        public ImagePack()
        {
        }

        public String Thumbnail { get; set; }
        public String Small { get; set; }
        public String Medium { get; set; }
        public String Large { get; set; }
        public String ExtraLarge { get; set; }
        public String Mega { get; set; }
        public String Back { get; set; }
    }
}
