/*
 * Loads an image file, applies one rotation or mirror, and saves the result under a new name.
 */
using System.Drawing;

namespace FunzioniComuni
{
    public class GestioneImmagini
    {

        public GestioneImmagini()
        {
        }

        public void Rotate(string ImageFile, RotationTypeEnum RotationType, string FileNameNew)
        {
            using (var MyImage = new Bitmap(ImageFile))
            {
                // Rotate90 turns the image a quarter turn clockwise, RotateOnX mirrors it left to
                // right, and any other value saves the image unchanged.
                switch (RotationType)
                {
                    case RotationTypeEnum.Rotate90:
                        {
                            MyImage.RotateFlip(RotateFlipType.Rotate90FlipNone);
                            break;
                        }

                    case RotationTypeEnum.RotateOnX:
                        {
                            MyImage.RotateFlip(RotateFlipType.RotateNoneFlipX);
                            break;
                        }
                }

                MyImage.Save(FileNameNew);
                MyImage.Dispose();
            }
        }
    }
}
