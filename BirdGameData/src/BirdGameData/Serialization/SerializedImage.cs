/*
 * Holds encoded image bytes together with a format tag, so they can be written to JSON. The two
 * static methods encode a Godot Image as lossless WebP or as PNG, and ReadImage decodes the bytes
 * using the format stored with them.
 */
using Godot;
using Newtonsoft.Json;
using WelteVikGodot.Core;

namespace BirdGameData.Serialization
{
    public record struct SerializedImage(
        [property: JsonProperty("format")]
        ImageFileFormat FileFormat,
        [property: JsonProperty("image_bytes")]
        byte[] ImageData)
    {

        public static SerializedImage SerializeWebP(Image image)
        {
            return new SerializedImage(
                FileFormat: ImageFileFormat.WebP,
                ImageData: image.SaveWebpToBuffer(lossy: false, quality: 0.75f));
        }

        public static SerializedImage SerializePng(Image image)
        {
            return new SerializedImage(
                FileFormat: ImageFileFormat.Png,
                ImageData: image.SavePngToBuffer());
        }

        public Image ReadImage()
        {
            // An empty byte array returns a placeholder photo's image instead of attempting to
            // decode.
            if (ImageData.Length == 0)
            {
                LocalClient.Error("Image has zero bytes of data, loading dead bird instead");
                return Photograph.CreateEmpty("EMPTY").Image;

            }
            // The load replaces this blank 512x512 image. Its error code is discarded, so if the
            // load fails the blank image is returned.
            var result = Image.CreateEmpty(width: 512, height: 512, useMipmaps: false, Image.Format.Rgb8);
            var _ = LoadDataIntoImage(result, FileFormat, ImageData);
            return result;
        }

        public static Error LoadDataIntoImage(Image image, ImageFileFormat format, byte[] data)
        {
            switch (format)
            {
                case ImageFileFormat.Png:
                    return image.LoadPngFromBuffer(data);
                case ImageFileFormat.WebP:
                    return image.LoadWebpFromBuffer(data);
            }

            // Any format other than PNG or WebP is printed and reported as Error.Unavailable.
            LocalClient.Print($"Unrecognized file format {format}");
            return Error.Unavailable;
        }

    }
}
