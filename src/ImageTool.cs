/*
 * Compares and recombines two bitmaps of the same size byte by byte, working on raw 24-bit pixel
 * memory through unsafe pointers. Each method clones the second image as its output, locks the two
 * inputs for reading and the clone for writing, walks every row pixel by pixel and channel by
 * channel, steps over each row's padding, then unlocks all three and returns the clone.
 * GetDifferenceImage stores the difference of second minus first modulo 256, and GetDiff does the
 * same but paints pixels whose three channels all match with a given color. RestoreDiff adds two
 * images modulo 256, so adding a first frame to its difference image gives back the second frame.
 * The caller owns the returned bitmap and disposes it.
 */
using System.Drawing;
using System.Drawing.Imaging;

namespace RecordIt
{
    public class ImageTool
    {
        /// <summary>
        /// Obtain diff between consecutive images
        /// </summary>
        public unsafe static Bitmap GetDifferenceImage(Bitmap image1,
          Bitmap image2)
        {
            // The clone gives the output image2's size. Unlike GetDiff, there is no null or size
            // check here, so both inputs must share image1's width and height.
            Bitmap clone = image2.Clone() as Bitmap;

            int height = image1.Height;
            int width = image1.Width;

            #region Locking portion 
            // All three locks ask for Format24bppRgb, so each pixel is three bytes in blue, green,
            // red order and the three buffers share one stride.
            BitmapData data = image1.LockBits(new Rectangle(0, 0, width, height),
              ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);

            BitmapData data2 = image2.LockBits(new Rectangle(0, 0, width, height),
              ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);

            BitmapData cloneData = clone.LockBits(new Rectangle(0, 0, width,
              height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            #endregion

            byte* scan0 = (byte*)data.Scan0;
            byte* scan1 = (byte*)data2.Scan0;
            byte* cloneScan0 = (byte*)cloneData.Scan0;


            // Stride is rounded up to a multiple of four bytes, so rows can end in unused bytes.
            // For a width of 101, a row holds 303 pixel bytes, the stride is 304 and the padding
            // is 1.
            int padding = data.Stride - image1.Width * 3;
            byte[] rgb = new byte[3];
            byte[] rgb2 = new byte[3];

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        rgb[i] = *scan0;
                        rgb2[i] = *scan1;

                        // Both branches give the difference modulo 256. For a first byte of 200
                        // and a second of 50, the difference is -150, and 255 - 150 + 1 = 106. For
                        // 50 then 200, the result is 150.
                        if (rgb2[i] - rgb[i] < 0)
                        {
                            *cloneScan0 = (byte)(255 + (rgb2[i] - rgb[i]) + 1);
                        }
                        else
                        {
                            *cloneScan0 = (byte)(rgb2[i] - rgb[i]);
                        }

                        scan0++;
                        scan1++;
                        cloneScan0++;
                    }
                }

                // The pointers have already moved past the pixel bytes of the row, so adding the
                // padding puts all three at the start of the next row.
                if (padding > 0)
                {
                    scan0 += padding;
                    scan1 += padding;
                    cloneScan0 += padding;
                }
            }

            #region pull out
            // The bitmaps cannot be used again until they are unlocked, and the pixels written to
            // the clone are kept only once it is unlocked.
            image1.UnlockBits(data);
            image2.UnlockBits(data2);
            clone.UnlockBits(cloneData);
            #endregion

            return clone;
        }

        /// <summary>
        /// gets the diff but preserves color
        /// </summary>
        public unsafe static Bitmap GetDiff(Bitmap image1, Bitmap image2, Color matchColor)
        {


            // Null inputs or inputs of different sizes give null rather than an exception, so
            // callers must check the result.
            if (image1 == null || image2 == null) return null;
            if (image1.Height != image2.Height || image1.Width != image2.Width)
                return null;

            Bitmap clone = image2.Clone() as Bitmap;

            int height = image1.Height;
            int width = image1.Width;

            #region  lock
            BitmapData data = image1.LockBits(new Rectangle(0, 0, width, height),
              ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);

            BitmapData data2 = image2.LockBits(new Rectangle(0, 0, width, height),
              ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);

            BitmapData cloneData = clone.LockBits(new Rectangle(0, 0, width,
              height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            #endregion

            byte* scan0 = (byte*)data.Scan0;
            byte* scan1 = (byte*)data2.Scan0;
            byte* cloneScan0 = (byte*)cloneData.Scan0;


            // The entries follow the blue, green, red byte order of the locked buffers, so
            // colorArray[i] lines up with channel i.
            byte[] colorArray = { 250, 250, 250 };
            colorArray[0] = matchColor.B; //blue
            colorArray[1] = matchColor.G; //green
            colorArray[2] = matchColor.R; //red


            int padding = data.Stride - image1.Width * 3;

            /*
             * Classic algorithm, in two major steps:
             * Each of the color bit components are scan and in each iteration:
                 - Determines if such values are similar
                 - Paint the image accordingly
             */
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    // sim counts how many of the pixel's three channels are equal in both images,
                    // so it ranges from 0 to 3.
                    int sim = 0;
                    byte[] rgb = new byte[3];
                    byte[] rgb2 = new byte[3];

                    // Only the source pointers advance in this loop. The output pointer moves in
                    // the second loop, once the whole pixel has been compared.
                    for (int i = 0; i < 3; i++)
                    {
                        rgb[i] = *scan0;
                        rgb2[i] = *scan1;

                        if (*scan0 == *scan1)
                        {
                            //if values are similar add to the counter
                            sim++;
                        }

                        scan0++;
                        scan1++;
                    }

                    for (int i = 0; i < 3; i++)
                    {
                        // A pixel is painted with matchColor only when all three channels match.
                        // If two channels match and one differs, all three channels get the modulo
                        // difference, which is 0 for the matching ones.
                        if (sim == 3)
                        {
                            //3 is the max, all the values of this pixels are the same, paint with the match color
                            *cloneScan0 = colorArray[i];
                        }
                        else if (rgb2[i] - rgb[i] < 0)
                        {
                            //necessary to use byte format and handle negative values
                            *cloneScan0 = (byte)(255 + (rgb2[i] - rgb[i]) + 1);
                        }
                        else
                        {
                            //assign differences from first to second image
                            *cloneScan0 = (byte)(rgb2[i] - rgb[i]);
                        }

                        cloneScan0++;

                    }
                }
                if (padding > 0)
                {
                    scan0 += padding;
                    scan1 += padding;
                    cloneScan0 += padding;
                }
            }

            #region release bits
            image1.UnlockBits(data);
            image2.UnlockBits(data2);
            clone.UnlockBits(cloneData);
            #endregion

            return clone;
        }




        /// <summary>
        /// Restore consecutive from diff -> not used, but interesting byproduct
        /// </summary>
        public unsafe static Bitmap RestoreDiff(Bitmap image1,
          Bitmap image2, Color matchColor)
        {
            if (image1 == null || image2 == null) return null;

            if (image1.Height != image2.Height || image1.Width != image2.Width)
                return null;

            Bitmap clone = image2.Clone() as Bitmap;

            int height = image1.Height;
            int width = image1.Width;

            #region Locking portion 
            BitmapData data = image1.LockBits(new Rectangle(0, 0, width, height),
              ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);

            BitmapData data2 = image2.LockBits(new Rectangle(0, 0, width, height),
              ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);

            BitmapData cloneData = clone.LockBits(new Rectangle(0, 0, width,
              height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            #endregion

            byte* scan0 = (byte*)data.Scan0;
            byte* scan1 = (byte*)data2.Scan0;
            byte* cloneScan0 = (byte*)cloneData.Scan0;

            byte[] colorArray = { 250, 250, 250 };
            colorArray[0] = matchColor.B; //blue
            colorArray[1] = matchColor.G; //green
            colorArray[2] = matchColor.R; //red

            int padding = data.Stride - image1.Width * 3;

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    // The byte cast wraps the sum. A first byte of 200 plus a difference byte of
                    // 106 gives 306, which becomes 50, the second frame's value from the
                    // GetDifferenceImage example.
                    for (int i = 0; i < 3; i++)
                    {
                        //add first and second image bit by bit so that they restore to it's original color
                        //that they had before being diff
                        *cloneScan0 = (byte)(*scan0 + *scan1);

                        scan0++;
                        scan1++;
                        cloneScan0++;

                    }
                }
                if (padding > 0)
                {
                    scan0 += padding;
                    scan1 += padding;
                    cloneScan0 += padding;
                }
            }

            #region pull out
            image1.UnlockBits(data);
            image2.UnlockBits(data2);
            clone.UnlockBits(cloneData);
            #endregion

            return clone;
        }
    }
}
