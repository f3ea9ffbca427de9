/*
 * Loads an image in any format ImageSharp recognises, resizes it to the given width and height,
 * and gives it back as GIF bytes; unreadable bytes make Load throw.
 */
using System.IO;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Processing;

namespace Encore.Utilities
{
    public static class Utility
    {
        public static byte[] GetThumbnail(int width, int height, byte[] imageBytes)
        {
            using (Image image = Image.Load(imageBytes))
            using (MemoryStream stream = new MemoryStream())
            {
                image.Mutate(context => context.Resize(width, height));
                image.SaveAsGif(stream);
                return stream.ToArray();
            }
        }
    }
}
