/*
 * Declares the list of image operations, the modes an operation can run in, and the delegate
 * signatures an operation uses. Three slider delegates set up up to three sliders, and each later
 * slider receives the values of the earlier ones. Two transform delegates give the size of the
 * output for a source bitmap and then fill a destination bitmap from that source.
 */
using DraraRio.Media.Imaging;
using System.Windows.Graphics;
using System.Windows.Threading;
using DraraRio.Phone.Controls;
using DraraRio.Math;
using System.Windows;

namespace DraraRio.PhotoStudio
{
    /// <summary>
    /// Members take implicit numbers from 0 in declaration order, so inserting one in the middle
    /// renumbers every member after it wherever the numeric value is kept.
    /// </summary>
    public enum OperationType
    {
        None,
        Identity,
        Crop,
        Symetries,
        HorizontalMirror,
        VerticalMirror,
        Rotation180,
        RotationMinus90,
        RotationPlus90,
        AutoLevel,
        Grayscale,
        Sepia,
        NegateColors,
        Sharpen,
        Blur,
        RevertToOriginal,
        Overexpose,
        Underexpose,
        Sepia1,
        Sepia2,
        Sepia3,
        SilentMovie,
        Depardon,
        CenteredBulge1,
        CenteredBulge2,
        CenteredPinch,
        AnalogGreen1,
        AnalogGreen2,
        AnalogGreen3,
        AnalogRed1,
        AnalogRed2,
        AnalogRed3,
        AnalogBlue1,
        AnalogBlue2,
        AnalogBlue3,
        NightVision1,
        NightVision2,
        NightVision3,
        PolaroidNB1,
        PolaroidNB2,
        PolaroidWB,
        HyperSat1,
        HyperSat2,
        VintageTinted,
        Test1,
        Test2,
        Test3,
        Test4,
        Test5,
        Test6,
        AddFrame,
        AddTextBubble,
        SimpleColorEffects,
        Threshold,
        BrightnessContrast,
        AddRGB,
        ShiftRGB,
        AdvShiftRGB,
        AddHSL,
        Colorize,
        Posterize,
        MultiplicativeTinted,
        Sigmasharpen,
        Boxblur,
        AddPlainColor,
        AddNoise,
        AddOvaleVignetting,
        AddColorGradient,
        Bulge,
        Pinch,
        FixRedEyes,
        ColorPop,
        AddPenDrawing,
        TestCurves,
        TestSCurves
    }
    /// <summary>
    /// Names the ways an operation can be carried out, starting with None.
    /// </summary>
    public enum OperationMode { None, Selection, Worker, Preview, Direct };

    /// <summary>
    /// The slider is passed by ref, so the callee may replace the control itself, not just
    /// configure it.
    /// </summary>
    public delegate void OPDSlider1Def(
        ref HSlider slider1,
        BitmapQueue bq);
    /// <summary>
    /// The first slider's value arrives as object, so the callee must cast it to the type that
    /// slider holds.
    /// </summary>
    public delegate void OPDSlider2Def(
        ref HSlider slider2, 
        object slider1value,
        BitmapQueue bq);
    /// <summary>
    /// Gets the values of both earlier sliders, in order, as objects.
    /// </summary>
    public delegate void OPDSlider3Def(
        ref HSlider slider3,
        object slider1value,
        object slider2value,
        BitmapQueue bq);
    /// <summary>
    /// Computes the output size from the source bitmap and the arguments; OPDTransformImage takes
    /// its destination as a separate parameter, so that bitmap exists before the transform call.
    /// </summary>
    public delegate IntSize OPDTransformSize(
        PSBitmap srcbmp, 
        EngineArgs engine,
        OperationArgs values);
    /// <summary>
    /// Writes the result into dstbmp from srcbmp and returns a bool.
    /// </summary>
    public delegate bool OPDTransformImage(
        PSBitmap dstbmp, 
        PSBitmap srcbmp, 
        EngineArgs engine,
        OperationArgs values);
}
