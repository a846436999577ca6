/*
 * Filtering choices: a default plus six filters, each offered plain, with dithering and with
 * dither diffusion.
 */
namespace TexturePacking.Entities
{
    public enum ImageFilteringMethod
    {
        DEFAULT,
        POINT,
        LINEAR,
        CUBIC,
        FANT,
        BOX,
        TRIANGLE,
        /// <summary>
        /// From here the six filters repeat in the same order as dithered variants.
        /// </summary>
        POINT_DITHER,
        LINEAR_DITHER,
        CUBIC_DITHER,
        FANT_DITHER,
        BOX_DITHER,
        TRIANGLE_DITHER,
        POINT_DITHER_DIFFUSION,
        LINEAR_DITHER_DIFFUSION,
        CUBIC_DITHER_DIFFUSION,
        FANT_DITHER_DIFFUSION,
        BOX_DITHER_DIFFUSION,
        TRIANGLE_DITHER_DIFFUSION
    }
}
