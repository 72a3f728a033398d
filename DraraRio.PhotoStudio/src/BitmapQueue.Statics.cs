/*
 * Builds the static table of image operations that BitmapQueue offers. Each OperationDefinition
 * ties an OperationType and a menu title to a size delegate, an image delegate and three
 * slider-definition delegates, plus flags for mode, run_async, fixedSize, fixedSliders and
 * xyAdjustable. Alongside these it fills the discrete slider value lists, each item pairing a
 * value with a label, and the text-bubble table, which gives each bubble image a rectangle. No
 * assignment here reads another static field, so the order of the blocks does not matter. All of
 * them are complete before any other static member of BitmapQueue can be reached.
 */
using System.Collections.Generic;
using System.Windows;
using DraraRio.Phone.Controls;

namespace DraraRio.PhotoStudio
{
	public partial class BitmapQueue
	{
		/// <summary>
		/// C# runs this once, before the first instance is created or any other static member is
		/// used. If a resource lookup or delegate creation here throws, the runtime raises
		/// TypeInitializationException and BitmapQueue stays unusable for the rest of the app
		/// domain. Every method group bound below must be static, because a static constructor has
		/// no instance to attach a delegate to.
		/// </summary>
		static BitmapQueue()
		{
			// This is the shape every Worker entry in this constructor shares: all three slider
			// delegates point at the _Disabled methods, fixedSliders and fixedSize are true, and
			// xyAdjustable is false. The title is joined once, at this point, so it reads as the
			// EffectSepia text followed by " 3". It will not follow a later change of UI culture.
			OperationDefinitionSepia3 = new OperationDefinition
			{
				type = OperationType.Sepia3,
				num = 73,
				mode = OperationMode.Worker,
				title = AppResources.EffectSepia + " 3",
				run_async = true,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSSepia3),
				transformImage = new OPDTransformImage(OPISepia3),
				fixedSliders = true,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_Disabled),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_Disabled),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_Disabled),
				xyAdjustable = false
			};
			// AnalogGreen1, 2 and 3 (nums 54, 55, 56) differ only in type, num, title suffix and
			// their OPS/OPI pair. A new variant needs its own OperationType value and its own pair
			// of static methods, because each delegate here is bound to one named method.
			OperationDefinitionAnalogGreen1 = new OperationDefinition
			{
				type = OperationType.AnalogGreen1,
				num = 54,
				mode = OperationMode.Worker,
				title = AppResources.EffectAnalogGreen + " 1",
				run_async = true,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSAnalogGreen1),
				transformImage = new OPDTransformImage(OPIAnalogGreen1),
				fixedSliders = true,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_Disabled),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_Disabled),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_Disabled),
				xyAdjustable = false
			};
			// run_async is false here, as it is for the other fixed rotations and both mirrors.
			// The title resource MenuRotation180 is also the label of value 4 in
			// SlidersRangeSymetriesType, so the menu and the slider show the same text.
			OperationDefinitionRotation180 = new OperationDefinition
			{
				type = OperationType.Rotation180,
				num = 8,
				mode = OperationMode.Worker,
				title = AppResources.MenuRotation180,
				run_async = false,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSRotation180),
				transformImage = new OPDTransformImage(OPIRotation180),
				fixedSliders = true,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_Disabled),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_Disabled),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_Disabled),
				xyAdjustable = false
			};
			// The title reuses SlidersSymetriesUnchangedTitle, the same resource that labels value
			// 1 of SlidersRangeSymetriesType. This entry and that slider choice therefore display
			// identical text.
			OperationDefinitionIdentity = new OperationDefinition
			{
				type = OperationType.Identity,
				num = 1,
				mode = OperationMode.Worker,
				title = AppResources.SlidersSymetriesUnchangedTitle,
				run_async = false,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSIdentity),
				transformImage = new OPDTransformImage(OPIIdentity),
				fixedSliders = true,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_Disabled),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_Disabled),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_Disabled),
				xyAdjustable = false
			};

			// This list has two items keyed by bool rather than int. false carries the
			// SlidersAddNoiseColorValueBW label and true the SlidersAddNoiseColorValueColor label.
			// ColorPop and AddPenDrawing get lists with the same pairs, but each is a separate
			// List instance, so changing one at runtime leaves the others as built.
			SlidersRangeAddNoiseColor =
				new List<HSliderDiscreteItem>
				{
					new HSliderDiscreteItem(false, AppResources.SlidersAddNoiseColorValueBW),
					new HSliderDiscreteItem(true, AppResources.SlidersAddNoiseColorValueColor),
				};
			// This is a Preview entry with two live slider definitions; slider 3 stays disabled.
			// It runs asynchronously, while keeping fixedSize and fixedSliders true like the plain
			// Worker effects.
			OperationDefinitionAddNoise = new OperationDefinition
			{
				type = OperationType.AddNoise,
				num = 30,
				mode = OperationMode.Preview,
				title = AppResources.MenuAddNoise,
				run_async = true,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSAddNoise),
				transformImage = new OPDTransformImage(OPIAddNoise),
				fixedSliders = true,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_AddNoise),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_AddNoise),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_Disabled),
				xyAdjustable = false
			};

			// There are eleven bubble images, each with a System.Windows Rect given as x, y,
			// width, height. The first entry covers x from 105 to 495 (105 + 390) and y from 70 to
			// 380 (70 + 310). Left and right variants share their rectangle, except the think 2
			// pair (x 100 against 120) and the angry pair (x 140 against 175).
			textBubbleDefinition = new TextBubbleDefinition[]
			{
				new TextBubbleDefinition { Name = "Images/bubbles/speechright1.png", ClientRect = new Rect(105, 70, 390, 310) },
				new TextBubbleDefinition { Name = "Images/bubbles/speechleft1.png", ClientRect = new Rect(105, 70, 390, 310) },
				new TextBubbleDefinition { Name = "Images/bubbles/squareright1.png", ClientRect = new Rect(60, 60, 480, 330) },
				new TextBubbleDefinition { Name = "Images/bubbles/squareleft1.png", ClientRect = new Rect(60, 60, 480, 330) },
				new TextBubbleDefinition { Name = "Images/bubbles/rectangle1.png", ClientRect = new Rect(60, 60, 480, 330) },
				new TextBubbleDefinition { Name = "Images/bubbles/thinkright1.png", ClientRect = new Rect(130, 95, 340, 260) },
				new TextBubbleDefinition { Name = "Images/bubbles/thinkleft1.png", ClientRect = new Rect(130, 95, 340, 260) },
				new TextBubbleDefinition { Name = "Images/bubbles/thinkright2.png", ClientRect = new Rect(100, 110, 380, 235) },
				new TextBubbleDefinition { Name = "Images/bubbles/thinkleft2.png", ClientRect = new Rect(120, 110, 380, 235) },
				new TextBubbleDefinition { Name = "Images/bubbles/angryright1.png", ClientRect = new Rect(140, 165, 430, 270) },
				new TextBubbleDefinition { Name = "Images/bubbles/angryleft1.png", ClientRect = new Rect(175, 165, 430, 270) },
			};
			// There are eleven discrete values, 1 to 11, one for each entry of
			// textBubbleDefinition, and each label is simply its number as text. If a bubble image
			// is added or removed without matching this list, the one-to-one count between the two
			// no longer holds.
			SlidersRangeAddTextBubbleType =
				new List<HSliderDiscreteItem>
				{
					new HSliderDiscreteItem(1, "1"),
					new HSliderDiscreteItem(2, "2"),
					new HSliderDiscreteItem(3, "3"),
					new HSliderDiscreteItem(4, "4"),
					new HSliderDiscreteItem(5, "5"),
					new HSliderDiscreteItem(6, "6"),
					new HSliderDiscreteItem(7, "7"),
					new HSliderDiscreteItem(8, "8"),
					new HSliderDiscreteItem(9, "9"),
					new HSliderDiscreteItem(10, "10"),
					new HSliderDiscreteItem(11, "11"),
				};
			// fixedSize is false and xyAdjustable is true, as with the Direct drawing tools,
			// though the mode is Preview. transformImage is bound to OPIStdAddTextBubble, so
			// searching for the usual OPI prefix plus the type name will not find this entry's
			// image method.
			OperationDefinitionAddTextBubble = new OperationDefinition
			{
				type = OperationType.AddTextBubble,
				num = 19,
				mode = OperationMode.Preview,
				title = AppResources.MenuAddTextBubble,
				run_async = false,
				fixedSize = false,
				transformSize = new OPDTransformSize(OPSAddTextBubble),
				transformImage = new OPDTransformImage(OPIStdAddTextBubble),
				fixedSliders = true,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_AddTextBubble),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_AddTextBubble),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_Disabled),
				xyAdjustable = true
			};
			// This static field starts out null here. Anything that reads it has to handle null
			// until other code assigns it.
			bitmapimageballon = null;
			// Sepia1, 2 and 3 carry nums 71, 72 and 73. They are told apart in the menu only by
			// the " 1", " 2" and " 3" suffix added to the shared EffectSepia text.
			OperationDefinitionSepia2 = new OperationDefinition
			{
				type = OperationType.Sepia2,
				num = 72,
				mode = OperationMode.Worker,
				title = AppResources.EffectSepia + " 2",
				run_async = true,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSSepia2),
				transformImage = new OPDTransformImage(OPISepia2),
				fixedSliders = true,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_Disabled),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_Disabled),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_Disabled),
				xyAdjustable = false
			};
			// This is a synchronous Worker entry with no sliders. Its title resource MenuGrayscale
			// is reused as the label of value 1 in SlidersRangeSimpleColorEffectsType.
			OperationDefinitionGrayscale = new OperationDefinition
			{
				type = OperationType.Grayscale,
				num = 11,
				mode = OperationMode.Worker,
				title = AppResources.MenuGrayscale,
				run_async = false,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSGrayscale),
				transformImage = new OPDTransformImage(OPIGrayscale),
				fixedSliders = true,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_Disabled),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_Disabled),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_Disabled),
				xyAdjustable = false
			};
			// All three slider definitions are live, each bound to its own _AddHSL method. The
			// menu shows MenuHueSaturation rather than a resource named after the type, so the
			// title and the enum name do not match.
			OperationDefinitionAddHSL = new OperationDefinition
			{
				type = OperationType.AddHSL,
				num = 25,
				mode = OperationMode.Preview,
				title = AppResources.MenuHueSaturation,
				run_async = true,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSAddHSL),
				transformImage = new OPDTransformImage(OPIAddHSL),
				fixedSliders = true,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_AddHSL),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_AddHSL),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_AddHSL),
				xyAdjustable = false
			};
			// This is the first of the numbered sepia variants. The plain Sepia entry (num 12) is
			// separate and uses the bare EffectSepia text, the same text as value 2 of the simple
			// color effects slider.
			OperationDefinitionSepia1 = new OperationDefinition
			{
				type = OperationType.Sepia1,
				num = 71,
				mode = OperationMode.Worker,
				title = AppResources.EffectSepia + " 1",
				run_async = true,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSSepia1),
				transformImage = new OPDTransformImage(OPISepia1),
				fixedSliders = true,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_Disabled),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_Disabled),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_Disabled),
				xyAdjustable = false
			};
			// AnalogRed1, 2 and 3 use nums 57, 58 and 59, and share the EffectAnalogRed base title
			// plus a numeric suffix.
			OperationDefinitionAnalogRed3 = new OperationDefinition
			{
				type = OperationType.AnalogRed3,
				num = 59,
				mode = OperationMode.Worker,
				title = AppResources.EffectAnalogRed + " 3",
				run_async = true,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSAnalogRed3),
				transformImage = new OPDTransformImage(OPIAnalogRed3),
				fixedSliders = true,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_Disabled),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_Disabled),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_Disabled),
				xyAdjustable = false
			};

			// These are four choices: 1 shows MenuGrayscale, 2 EffectSepia, 3 MenuNegateColors and
			// 4 MenuThreshold. The labels are the same resources used as titles by the standalone
			// Grayscale, Sepia, NegateColors and Threshold entries, so for example value 3 reads
			// exactly like the NegateColors menu item.
			SlidersRangeSimpleColorEffectsType =
				new List<HSliderDiscreteItem>
				{
					new HSliderDiscreteItem(1, AppResources.MenuGrayscale),
					new HSliderDiscreteItem(2, AppResources.EffectSepia),
					new HSliderDiscreteItem(3, AppResources.MenuNegateColors),
					new HSliderDiscreteItem(4, AppResources.MenuThreshold),
				};
			// fixedSliders is false here while slider 3 remains disabled. This is one of seven
			// entries in this constructor with that flag false; the others are AdvShiftRGB,
			// ColorPop, AddPlainColor, FixRedEyes, AddFrame and AddPenDrawing.
			OperationDefinitionSimpleColorEffects = new OperationDefinition
			{
				type = OperationType.SimpleColorEffects,
				num = 13,
				mode = OperationMode.Preview,
				title = AppResources.MenuSimpleColorEffects,
				run_async = true,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSSimpleColorEffects),
				transformImage = new OPDTransformImage(OPISimpleColorEffects),
				fixedSliders = false,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_SimpleColorEffects),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_SimpleColorEffects),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_Disabled),
				xyAdjustable = false
			};
			// Test1 to Test6 occupy nums 81 to 86. Each takes its title from its own EffectTest
			// resource rather than a literal string, so these titles are localized like the rest.
			OperationDefinitionTest6 = new OperationDefinition
			{
				type = OperationType.Test6,
				num = 86,
				mode = OperationMode.Worker,
				title = AppResources.EffectTest6,
				run_async = true,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSTest6),
				transformImage = new OPDTransformImage(OPITest6),
				fixedSliders = true,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_Disabled),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_Disabled),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_Disabled),
				xyAdjustable = false
			};
			// This shares the EffectHyperSat base title with HyperSat1 and differs only by the "
			// 2" suffix and its bound OPSHyperSat2/OPIHyperSat2 pair.
			OperationDefinitionHyperSat2 = new OperationDefinition
			{
				type = OperationType.HyperSat2,
				num = 64,
				mode = OperationMode.Worker,
				title = AppResources.EffectHyperSat + " 2",
				run_async = true,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSHyperSat2),
				transformImage = new OPDTransformImage(OPIHyperSat2),
				fixedSliders = true,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_Disabled),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_Disabled),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_Disabled),
				xyAdjustable = false
			};
			// This is the middle AnalogRed variant. Apart from num 58 and its method pair, its
			// flags match the other Worker effects exactly.
			OperationDefinitionAnalogRed2 = new OperationDefinition
			{
				type = OperationType.AnalogRed2,
				num = 58,
				mode = OperationMode.Worker,
				title = AppResources.EffectAnalogRed + " 2",
				run_async = true,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSAnalogRed2),
				transformImage = new OPDTransformImage(OPIAnalogRed2),
				fixedSliders = true,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_Disabled),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_Disabled),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_Disabled),
				xyAdjustable = false
			};

			// There are six values, 1 to 6. Each label is the title resource of a standalone
			// entry: Identity, HorizontalMirror, VerticalMirror, Rotation180, RotationPlus90 and
			// RotationMinus90, in that order. For example, value 5 shows the same text as the
			// RotationPlus90 menu item.
			SlidersRangeSymetriesType =
				new List<HSliderDiscreteItem>
				{
					new HSliderDiscreteItem(1, AppResources.SlidersSymetriesUnchangedTitle),
					new HSliderDiscreteItem(2, AppResources.MenuHorizontalMirror),
					new HSliderDiscreteItem(3, AppResources.MenuVerticalMirror),
					new HSliderDiscreteItem(4, AppResources.MenuRotation180),
					new HSliderDiscreteItem(5, AppResources.MenuRotationPlus90),
					new HSliderDiscreteItem(6, AppResources.MenuRotationMinus90),
				};
			// Only slider 1 is live, reading from the symmetry choices above. fixedSize is false,
			// and the choices include both 90-degree rotations, which turn an 800 by 600 image
			// into 600 by 800.
			OperationDefinitionSymetries = new OperationDefinition
			{
				type = OperationType.Symetries,
				num = 3,
				mode = OperationMode.Preview,
				title = AppResources.MenuSymetries,
				run_async = false,
				fixedSize = false,
				transformSize = new OPDTransformSize(OPSSymetries),
				transformImage = new OPDTransformImage(OPISymetries),
				fixedSliders = true,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_Symetries),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_Disabled),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_Disabled),
				xyAdjustable = false
			};

			// These are four channel choices: 1 uses the SlidersRGBRGBTitle label, and 2, 3 and 4
			// use the red, green and blue title resources.
			SlidersRangeColorType =
				new List<HSliderDiscreteItem>
				{
					new HSliderDiscreteItem(1, AppResources.SlidersRGBRGBTitle),
					new HSliderDiscreteItem(2, AppResources.SlidersRGBRedTitle),
					new HSliderDiscreteItem(3, AppResources.SlidersRGBGreenTitle),
					new HSliderDiscreteItem(4, AppResources.SlidersRGBBlueTitle),
				};
			// At num 90 this is the highest num in this constructor. All three sliders are live
			// and fixedSliders is false, which puts it in the small group whose slider set is not
			// fixed.
			OperationDefinitionAdvShiftRGB = new OperationDefinition
			{
				type = OperationType.AdvShiftRGB,
				num = 90,
				mode = OperationMode.Preview,
				title = AppResources.MenuAdvShiftRGB,
				run_async = true,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSAdvShiftRGB),
				transformImage = new OPDTransformImage(OPIAdvShiftRGB),
				fixedSliders = false,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_AdvShiftRGB),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_AdvShiftRGB),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_AdvShiftRGB),
				xyAdjustable = false
			};
			// This is a Worker test effect with no sliders. Like the other Test entries, it runs
			// asynchronously at fixed size.
			OperationDefinitionTest5 = new OperationDefinition
			{
				type = OperationType.Test5,
				num = 85,
				mode = OperationMode.Worker,
				title = AppResources.EffectTest5,
				run_async = true,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSTest5),
				transformImage = new OPDTransformImage(OPITest5),
				fixedSliders = true,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_Disabled),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_Disabled),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_Disabled),
				xyAdjustable = false
			};
			// NightVision1, 2 and 3 share the EffectNightVision base title. This third one has num
			// 66.
			OperationDefinitionNightVision3 = new OperationDefinition
			{
				type = OperationType.NightVision3,
				num = 66,
				mode = OperationMode.Worker,
				title = AppResources.EffectNightVision + " 3",
				run_async = true,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSNightVision3),
				transformImage = new OPDTransformImage(OPINightVision3),
				fixedSliders = true,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_Disabled),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_Disabled),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_Disabled),
				xyAdjustable = false
			};
			// This is the first HyperSat variant. Its title is EffectHyperSat followed by " 1",
			// and it binds OPSHyperSat1 and OPIHyperSat1.
			OperationDefinitionHyperSat1 = new OperationDefinition
			{
				type = OperationType.HyperSat1,
				num = 64,
				mode = OperationMode.Worker,
				title = AppResources.EffectHyperSat + " 1",
				run_async = true,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSHyperSat1),
				transformImage = new OPDTransformImage(OPIHyperSat1),
				fixedSliders = true,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_Disabled),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_Disabled),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_Disabled),
				xyAdjustable = false
			};
			// This is the first AnalogRed variant, at num 57, with all sliders disabled.
			OperationDefinitionAnalogRed1 = new OperationDefinition
			{
				type = OperationType.AnalogRed1,
				num = 57,
				mode = OperationMode.Worker,
				title = AppResources.EffectAnalogRed + " 1",
				run_async = true,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSAnalogRed1),
				transformImage = new OPDTransformImage(OPIAnalogRed1),
				fixedSliders = true,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_Disabled),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_Disabled),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_Disabled),
				xyAdjustable = false
			};

			// These are two action choices: 1 uses the SlidersDirectDrawingActionDraw label and 2
			// the SlidersDirectDrawingActionPanZoom label. FixRedEyes and AddPenDrawing each get
			// their own list with the same two pairs.
			SlidersRangeColorPopAction =
				new List<HSliderDiscreteItem>
				{
					new HSliderDiscreteItem(1, AppResources.SlidersDirectDrawingActionDraw),
					new HSliderDiscreteItem(2, AppResources.SlidersDirectDrawingActionPanZoom)
				};
			// The pairs are the same as the AddNoise color list: false with the
			// SlidersAddNoiseColorValueBW label and true with the Color label. This is a separate
			// instance used for this entry's sliders.
			SlidersRangeColorPopColor =
				new List<HSliderDiscreteItem>
				{
					new HSliderDiscreteItem(false, AppResources.SlidersAddNoiseColorValueBW),
					new HSliderDiscreteItem(true, AppResources.SlidersAddNoiseColorValueColor)
				};
			// This is a Direct mode entry, as are FixRedEyes and AddPenDrawing. All three have
			// fixedSliders false and xyAdjustable true, and use two live sliders, with slider 3
			// disabled for ColorPop.
			OperationDefinitionColorPop = new OperationDefinition
			{
				type = OperationType.ColorPop,
				num = 38,
				mode = OperationMode.Direct,
				title = AppResources.MenuColorPop,
				run_async = true,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSColorPop),
				transformImage = new OPDTransformImage(OPIColorPop),
				fixedSliders = false,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_ColorPop),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_ColorPop),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_Disabled),
				xyAdjustable = true
			};
			// This is the only Selection mode entry, and the only one whose transformSize and
			// transformImage are null. Invoking either delegate for this entry would throw
			// NullReferenceException, so callers have to check for null or branch on mode before
			// calling them.
			OperationDefinitionCrop = new OperationDefinition
			{
				type = OperationType.Crop,
				num = 2,
				mode = OperationMode.Selection,
				title = AppResources.MenuCrop,
				run_async = false,
				fixedSize = false,
				transformSize = null,
				transformImage = null,
				fixedSliders = true,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_Disabled),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_Disabled),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_Disabled),
				xyAdjustable = false
			};
			// This is a Worker test effect numbered 84, configured identically to Test1 to Test6
			// apart from its method pair and title.
			OperationDefinitionTest4 = new OperationDefinition
			{
				type = OperationType.Test4,
				num = 84,
				mode = OperationMode.Worker,
				title = AppResources.EffectTest4,
				run_async = true,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSTest4),
				transformImage = new OPDTransformImage(OPITest4),
				fixedSliders = true,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_Disabled),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_Disabled),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_Disabled),
				xyAdjustable = false
			};
			// Underexpose (num 75) and Overexpose (num 67) are separate Worker entries with no
			// sliders. Each has its own title resource and OPS/OPI pair.
			OperationDefinitionUnderexpose = new OperationDefinition
			{
				type = OperationType.Underexpose,
				num = 75,
				mode = OperationMode.Worker,
				title = AppResources.EffectUnderexpose,
				run_async = true,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSUnderexpose),
				transformImage = new OPDTransformImage(OPIUnderexpose),
				fixedSliders = true,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_Disabled),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_Disabled),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_Disabled),
				xyAdjustable = false
			};
			// This is the second NightVision variant, at num 65. Its title is EffectNightVision
			// followed by " 2".
			OperationDefinitionNightVision2 = new OperationDefinition
			{
				type = OperationType.NightVision2,
				num = 65,
				mode = OperationMode.Worker,
				title = AppResources.EffectNightVision + " 2",
				run_async = true,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSNightVision2),
				transformImage = new OPDTransformImage(OPINightVision2),
				fixedSliders = true,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_Disabled),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_Disabled),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_Disabled),
				xyAdjustable = false
			};
			// This is a synchronous, slider-free rotation. Its title resource is also the label of
			// value 6 in the symmetry choices.
			OperationDefinitionRotationMinus90 = new OperationDefinition
			{
				type = OperationType.RotationMinus90,
				num = 7,
				mode = OperationMode.Worker,
				title = AppResources.MenuRotationMinus90,
				run_async = false,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSRotationMinus90),
				transformImage = new OPDTransformImage(OPIRotationMinus90),
				fixedSliders = true,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_Disabled),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_Disabled),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_Disabled),
				xyAdjustable = false
			};
			// run_async is false, and the entry still provides a size delegate and an image
			// delegate like any other Worker operation, rather than being handled specially here.
			OperationDefinitionRevertToOriginal = new OperationDefinition
			{
				type = OperationType.RevertToOriginal,
				num = 37,
				mode = OperationMode.Worker,
				title = AppResources.MenuRevertToOriginal,
				run_async = false,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSRevertToOriginal),
				transformImage = new OPDTransformImage(OPIRevertToOriginal),
				fixedSliders = true,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_Disabled),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_Disabled),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_Disabled),
				xyAdjustable = false
			};
			// This is the first NightVision variant. It has the same flags as the other two and
			// differs only in title suffix and bound methods.
			OperationDefinitionNightVision1 = new OperationDefinition
			{
				type = OperationType.NightVision1,
				num = 64,
				mode = OperationMode.Worker,
				title = AppResources.EffectNightVision + " 1",
				run_async = true,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSNightVision1),
				transformImage = new OPDTransformImage(OPINightVision1),
				fixedSliders = true,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_Disabled),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_Disabled),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_Disabled),
				xyAdjustable = false
			};
			// This is the third test effect, num 83. It has the same flags as the other Test
			// entries.
			OperationDefinitionTest3 = new OperationDefinition
			{
				type = OperationType.Test3,
				num = 83,
				mode = OperationMode.Worker,
				title = AppResources.EffectTest3,
				run_async = true,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSTest3),
				transformImage = new OPDTransformImage(OPITest3),
				fixedSliders = true,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_Disabled),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_Disabled),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_Disabled),
				xyAdjustable = false
			};
			// CenteredBulge1 and 2 (nums 60 and 61) are Worker entries with xyAdjustable false.
			// The separate Bulge entry is a Preview entry with two sliders and xyAdjustable true.
			OperationDefinitionCenteredBulge2 = new OperationDefinition
			{
				type = OperationType.CenteredBulge2,
				num = 61,
				mode = OperationMode.Worker,
				title = AppResources.EffectCenteredBulge + " 2",
				run_async = true,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSCenteredBulge2),
				transformImage = new OPDTransformImage(OPICenteredBulge2),
				fixedSliders = true,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_Disabled),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_Disabled),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_Disabled),
				xyAdjustable = false
			};

			// There are fifteen values in three runs of five: 1 to 5 use the T1 to T5 labels, 6 to
			// 10 the TB1 to TB5 labels, and 11 to 15 the P1 to P5 labels. So value 7 shows the TB2
			// label and value 13 the P3 label.
			SlidersRangeAddColorGradientType =
				new List<HSliderDiscreteItem>
				{
					new HSliderDiscreteItem(1, AppResources.SlidersAddColorGradientTypeT1),
					new HSliderDiscreteItem(2, AppResources.SlidersAddColorGradientTypeT2),
					new HSliderDiscreteItem(3, AppResources.SlidersAddColorGradientTypeT3),
					new HSliderDiscreteItem(4, AppResources.SlidersAddColorGradientTypeT4),
					new HSliderDiscreteItem(5, AppResources.SlidersAddColorGradientTypeT5),
					new HSliderDiscreteItem(6, AppResources.SlidersAddColorGradientTypeTB1),
					new HSliderDiscreteItem(7, AppResources.SlidersAddColorGradientTypeTB2),
					new HSliderDiscreteItem(8, AppResources.SlidersAddColorGradientTypeTB3),
					new HSliderDiscreteItem(9, AppResources.SlidersAddColorGradientTypeTB4),
					new HSliderDiscreteItem(10, AppResources.SlidersAddColorGradientTypeTB5),
					new HSliderDiscreteItem(11, AppResources.SlidersAddColorGradientTypeP1),
					new HSliderDiscreteItem(12, AppResources.SlidersAddColorGradientTypeP2),
					new HSliderDiscreteItem(13, AppResources.SlidersAddColorGradientTypeP3),
					new HSliderDiscreteItem(14, AppResources.SlidersAddColorGradientTypeP4),
					new HSliderDiscreteItem(15, AppResources.SlidersAddColorGradientTypeP5),
				};
			// All three sliders are live, each bound to its own _AddColorGradient method, while
			// fixedSliders stays true.
			OperationDefinitionAddColorGradient = new OperationDefinition
			{
				type = OperationType.AddColorGradient,
				num = 32,
				mode = OperationMode.Preview,
				title = AppResources.MenuAddColorGradient,
				run_async = true,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSAddColorGradient),
				transformImage = new OPDTransformImage(OPIAddColorGradient),
				fixedSliders = true,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_AddColorGradient),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_AddColorGradient),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_AddColorGradient),
				xyAdjustable = false
			};
			// This is a test effect at num 82, with all sliders disabled and asynchronous running.
			OperationDefinitionTest2 = new OperationDefinition
			{
				type = OperationType.Test2,
				num = 82,
				mode = OperationMode.Worker,
				title = AppResources.EffectTest2,
				run_async = true,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSTest2),
				transformImage = new OPDTransformImage(OPITest2),
				fixedSliders = true,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_Disabled),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_Disabled),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_Disabled),
				xyAdjustable = false
			};

			// There are five choices: 1 and 2 carry the Warming1 and Warming2 labels, 3 and 4 the
			// Cooling1 and Cooling2 labels, and 5 the PlainColorFilterArbitrary label.
			SlidersRangeAddPlainColorType =
				new List<HSliderDiscreteItem>
				{
					new HSliderDiscreteItem(1, AppResources.PlainColorFilterWarming1),
					new HSliderDiscreteItem(2, AppResources.PlainColorFilterWarming2),
					new HSliderDiscreteItem(3, AppResources.PlainColorFilterCooling1),
					new HSliderDiscreteItem(4, AppResources.PlainColorFilterCooling2),
					new HSliderDiscreteItem(5, AppResources.PlainColorFilterArbitrary),
				};
			// Both fixedSize and fixedSliders are false, and all three slider definitions are
			// live. AddFrame is the only other entry here with that combination.
			OperationDefinitionAddPlainColor = new OperationDefinition
			{
				type = OperationType.AddPlainColor,
				num = 29,
				mode = OperationMode.Preview,
				title = AppResources.MenuAddPlainColor,
				run_async = true,
				fixedSize = false,
				transformSize = new OPDTransformSize(OPSAddPlainColor),
				transformImage = new OPDTransformImage(OPIAddPlainColor),
				fixedSliders = false,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_AddPlainColor),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_AddPlainColor),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_AddPlainColor),
				xyAdjustable = false
			};
			// This is a synchronous rotation with fixedSize true. Its title resource also labels
			// value 5 of the symmetry choices.
			OperationDefinitionRotationPlus90 = new OperationDefinition
			{
				type = OperationType.RotationPlus90,
				num = 6,
				mode = OperationMode.Worker,
				title = AppResources.MenuRotationPlus90,
				run_async = false,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSRotationPlus90),
				transformImage = new OPDTransformImage(OPIRotationPlus90),
				fixedSliders = true,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_Disabled),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_Disabled),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_Disabled),
				xyAdjustable = false
			};
			// This Worker entry and the Preview entry Sigmasharpen both use MenuSharpen as their
			// title. Only the type, the mode and the slider set tell the two apart.
			OperationDefinitionSharpen = new OperationDefinition
			{
				type = OperationType.Sharpen,
				num = 14,
				mode = OperationMode.Worker,
				title = AppResources.MenuSharpen,
				run_async = true,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSSharpen),
				transformImage = new OPDTransformImage(OPISharpen),
				fixedSliders = true,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_Disabled),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_Disabled),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_Disabled),
				xyAdjustable = false
			};
			// This is the first test effect, num 81. Its title comes from EffectTest1.
			OperationDefinitionTest1 = new OperationDefinition
			{
				type = OperationType.Test1,
				num = 81,
				mode = OperationMode.Worker,
				title = AppResources.EffectTest1,
				run_async = true,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSTest1),
				transformImage = new OPDTransformImage(OPITest1),
				fixedSliders = true,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_Disabled),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_Disabled),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_Disabled),
				xyAdjustable = false
			};
			// This is the first centered bulge variant, at num 60, with EffectCenteredBulge plus "
			// 1" as its title.
			OperationDefinitionCenteredBulge1 = new OperationDefinition
			{
				type = OperationType.CenteredBulge1,
				num = 60,
				mode = OperationMode.Worker,
				title = AppResources.EffectCenteredBulge + " 1",
				run_async = true,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSCenteredBulge1),
				transformImage = new OPDTransformImage(OPICenteredBulge1),
				fixedSliders = true,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_Disabled),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_Disabled),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_Disabled),
				xyAdjustable = false
			};
			// This is a Preview entry with one live slider that runs synchronously. Its title
			// resource MenuThreshold is also value 4 of the simple color effects choices.
			OperationDefinitionThreshold = new OperationDefinition
			{
				type = OperationType.Threshold,
				num = 20,
				mode = OperationMode.Preview,
				title = AppResources.MenuThreshold,
				run_async = false,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSThreshold),
				transformImage = new OPDTransformImage(OPIThreshold),
				fixedSliders = true,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_Threshold),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_Disabled),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_Disabled),
				xyAdjustable = false
			};
			// This is a Worker effect, num 63, with its own EffectDepardon title and no sliders.
			OperationDefinitionDepardon = new OperationDefinition
			{
				type = OperationType.Depardon,
				num = 63,
				mode = OperationMode.Worker,
				title = AppResources.EffectDepardon,
				run_async = true,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSDepardon),
				transformImage = new OPDTransformImage(OPIDepardon),
				fixedSliders = true,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_Disabled),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_Disabled),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_Disabled),
				xyAdjustable = false
			};
			// This is the Preview counterpart to Sharpen: it has one live slider bound to
			// OPDSlider1Def_Sigmasharpen, runs asynchronously, and shows the same MenuSharpen
			// title.
			OperationDefinitionSigmasharpen = new OperationDefinition
			{
				type = OperationType.Sigmasharpen,
				num = 17,
				mode = OperationMode.Preview,
				title = AppResources.MenuSharpen,
				run_async = true,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSSigmasharpen),
				transformImage = new OPDTransformImage(OPISigmasharpen),
				fixedSliders = true,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_Sigmasharpen),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_Disabled),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_Disabled),
				xyAdjustable = false
			};
			// This is a Worker effect with no sliders. Its MenuNegateColors title is also value 3
			// of the simple color effects choices.
			OperationDefinitionNegateColors = new OperationDefinition
			{
				type = OperationType.NegateColors,
				num = 13,
				mode = OperationMode.Worker,
				title = AppResources.MenuNegateColors,
				run_async = true,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSNegateColors),
				transformImage = new OPDTransformImage(OPINegateColors),
				fixedSliders = true,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_Disabled),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_Disabled),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_Disabled),
				xyAdjustable = false
			};
			// PolaroidNB1 and PolaroidNB2 both use the EffectPolaroidNB title with no suffix. Only
			// the type, num and bound methods separate them.
			OperationDefinitionPolaroidNB2 = new OperationDefinition
			{
				type = OperationType.PolaroidNB2,
				num = 69,
				mode = OperationMode.Worker,
				title = AppResources.EffectPolaroidNB,
				run_async = true,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSPolaroidNB2),
				transformImage = new OPDTransformImage(OPIPolaroidNB2),
				fixedSliders = true,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_Disabled),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_Disabled),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_Disabled),
				xyAdjustable = false
			};
			// Boxblur is a Preview entry with one live slider. Blur, at num 16, is a Worker entry
			// with no sliders.
			OperationDefinitionBoxblur = new OperationDefinition
			{
				type = OperationType.Boxblur,
				num = 15,
				mode = OperationMode.Preview,
				title = AppResources.MenuBoxblur,
				run_async = true,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSBoxblur),
				transformImage = new OPDTransformImage(OPIBoxblur),
				fixedSliders = true,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_Boxblur),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_Disabled),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_Disabled),
				xyAdjustable = false
			};
			// This is a Worker effect at num 74, configured like the other fixed-look effects.
			OperationDefinitionSilentMovie = new OperationDefinition
			{
				type = OperationType.SilentMovie,
				num = 74,
				mode = OperationMode.Worker,
				title = AppResources.EffectSilentMovie,
				run_async = true,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSSilentMovie),
				transformImage = new OPDTransformImage(OPISilentMovie),
				fixedSliders = true,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_Disabled),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_Disabled),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_Disabled),
				xyAdjustable = false
			};
			// The title is a literal string, not an AppResources lookup, so unlike the other
			// entries it is not localized. It has one live slider.
			OperationDefinitionTestCurves = new OperationDefinition
			{
				type = OperationType.TestCurves,
				num = 35,
				mode = OperationMode.Preview,
				title = "test curves",
				run_async = true,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSTestCurves),
				transformImage = new OPDTransformImage(OPITestCurves),
				fixedSliders = true,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_TestCurves),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_Disabled),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_Disabled),
				xyAdjustable = false
			};
			// This is the first Polaroid variant, num 68, with the same title text as PolaroidNB2.
			OperationDefinitionPolaroidNB1 = new OperationDefinition
			{
				type = OperationType.PolaroidNB1,
				num = 68,
				mode = OperationMode.Worker,
				title = AppResources.EffectPolaroidNB,
				run_async = true,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSPolaroidNB1),
				transformImage = new OPDTransformImage(OPIPolaroidNB1),
				fixedSliders = true,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_Disabled),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_Disabled),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_Disabled),
				xyAdjustable = false
			};
			// This is a Preview entry with one live slider that runs synchronously, as Threshold
			// and Posterize do.
			OperationDefinitionMultiplicativeTinted = new OperationDefinition
			{
				type = OperationType.MultiplicativeTinted,
				num = 28,
				mode = OperationMode.Preview,
				title = AppResources.MenuMultiplicativeTinted,
				run_async = false,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSMultiplicativeTinted),
				transformImage = new OPDTransformImage(OPIMultiplicativeTinted),
				fixedSliders = true,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_MultiplicativeTinted),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_Disabled),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_Disabled),
				xyAdjustable = false
			};
			// This is the plain sepia entry, num 12, titled with the bare EffectSepia text and
			// with no sliders, separate from the numbered Sepia1 to Sepia3 variants.
			OperationDefinitionSepia = new OperationDefinition
			{
				type = OperationType.Sepia,
				num = 12,
				mode = OperationMode.Worker,
				title = AppResources.EffectSepia,
				run_async = true,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSSepia),
				transformImage = new OPDTransformImage(OPISepia),
				fixedSliders = true,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_Disabled),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_Disabled),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_Disabled),
				xyAdjustable = false
			};
			// This is a synchronous mirror with no sliders. Its title resource also labels value 3
			// of the symmetry choices.
			OperationDefinitionVerticalMirror = new OperationDefinition
			{
				type = OperationType.VerticalMirror,
				num = 5,
				mode = OperationMode.Worker,
				title = AppResources.MenuVerticalMirror,
				run_async = false,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSVerticalMirror),
				transformImage = new OPDTransformImage(OPIVerticalMirror),
				fixedSliders = true,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_Disabled),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_Disabled),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_Disabled),
				xyAdjustable = false
			};
			// This is a Worker effect at num 70, with its own EffectPolaroidWB title.
			OperationDefinitionPolaroidWB = new OperationDefinition
			{
				type = OperationType.PolaroidWB,
				num = 70,
				mode = OperationMode.Worker,
				title = AppResources.EffectPolaroidWB,
				run_async = true,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSPolaroidWB),
				transformImage = new OPDTransformImage(OPIPolaroidWB),
				fixedSliders = true,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_Disabled),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_Disabled),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_Disabled),
				xyAdjustable = false
			};
			// AddRGB (num 22) and ShiftRGB (num 23) are both Preview entries with three live
			// sliders and the same flags. Each binds its own OPS/OPI pair and slider methods.
			OperationDefinitionAddRGB = new OperationDefinition
			{
				type = OperationType.AddRGB,
				num = 22,
				mode = OperationMode.Preview,
				title = AppResources.MenuAddRGB,
				run_async = true,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSAddRGB),
				transformImage = new OPDTransformImage(OPIAddRGB),
				fixedSliders = true,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_AddRGB),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_AddRGB),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_AddRGB),
				xyAdjustable = false
			};

			// These are the draw and pan/zoom choices for FixRedEyes, held in their own list
			// instance, separate from the ColorPop and AddPenDrawing action lists.
			SlidersRangeFixRedEyesAction =
				new List<HSliderDiscreteItem>
				{
					new HSliderDiscreteItem(1, AppResources.SlidersDirectDrawingActionDraw),
					new HSliderDiscreteItem(2, AppResources.SlidersDirectDrawingActionPanZoom)
				};
			// This is a Direct mode entry with xyAdjustable true and fixedSliders false. Slider 3
			// is disabled, and it runs asynchronously like ColorPop.
			OperationDefinitionFixRedEyes = new OperationDefinition
			{
				type = OperationType.FixRedEyes,
				num = 39,
				mode = OperationMode.Direct,
				title = AppResources.MenuFixRedEyes,
				run_async = true,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSFixRedEyes),
				transformImage = new OPDTransformImage(OPIFixRedEyes),
				fixedSliders = false,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_FixRedEyes),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_FixRedEyes),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_Disabled),
				xyAdjustable = true
			};

			// There are six frame styles, 1 to 6. Values 1 to 3 use the thin, medium and thick
			// rectangle border labels, 4 and 5 the soft and noisy edge labels, and 6
			// MenuPolaBorder.
			SlidersRangeAddFrameType =
				new List<HSliderDiscreteItem>
				{
					new HSliderDiscreteItem(1, AppResources.MenuThinRectangleBorder),
					new HSliderDiscreteItem(2, AppResources.MenuMediumRectangleBorder),
					new HSliderDiscreteItem(3, AppResources.MenuThickRectangleBorder),
					new HSliderDiscreteItem(4, AppResources.MenuSoftEdgeBorder),
					new HSliderDiscreteItem(5, AppResources.MenuNoisyEdgeBorder),
					new HSliderDiscreteItem(6, AppResources.MenuPolaBorder),
				};
			// This is a synchronous Preview entry with fixedSize and fixedSliders both false and
			// all three slider definitions live.
			OperationDefinitionAddFrame = new OperationDefinition
			{
				type = OperationType.AddFrame,
				num = 18,
				mode = OperationMode.Preview,
				title = AppResources.MenuAddFrame,
				run_async = false,
				fixedSize = false,
				transformSize = new OPDTransformSize(OPSAddFrame),
				transformImage = new OPDTransformImage(OPIAddFrame),
				fixedSliders = false,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_AddFrame),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_AddFrame),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_AddFrame),
				xyAdjustable = false
			};
			// This is a Worker blur with no sliders, distinct from the Preview entry Boxblur,
			// which has one slider.
			OperationDefinitionBlur = new OperationDefinition
			{
				type = OperationType.Blur,
				num = 16,
				mode = OperationMode.Worker,
				title = AppResources.MenuBlur,
				run_async = true,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSBlur),
				transformImage = new OPDTransformImage(OPIBlur),
				fixedSliders = true,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_Disabled),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_Disabled),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_Disabled),
				xyAdjustable = false
			};
			// AnalogBlue1, 2 and 3 use nums 51, 52 and 53. This is the third, titled
			// EffectAnalogBlue followed by " 3".
			OperationDefinitionAnalogBlue3 = new OperationDefinition
			{
				type = OperationType.AnalogBlue3,
				num = 53,
				mode = OperationMode.Worker,
				title = AppResources.EffectAnalogBlue + " 3",
				run_async = true,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSAnalogBlue3),
				transformImage = new OPDTransformImage(OPIAnalogBlue3),
				fixedSliders = true,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_Disabled),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_Disabled),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_Disabled),
				xyAdjustable = false
			};
			// This is a synchronous mirror, num 4. Its title resource also labels value 2 of the
			// symmetry choices.
			OperationDefinitionHorizontalMirror = new OperationDefinition
			{
				type = OperationType.HorizontalMirror,
				num = 4,
				mode = OperationMode.Worker,
				title = AppResources.MenuHorizontalMirror,
				run_async = false,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSHorizontalMirror),
				transformImage = new OPDTransformImage(OPIHorizontalMirror),
				fixedSliders = true,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_Disabled),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_Disabled),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_Disabled),
				xyAdjustable = false
			};
			// This has three live sliders bound to the _ShiftRGB methods and fixedSliders true.
			// The AdvShiftRGB entry instead sets fixedSliders to false.
			OperationDefinitionShiftRGB = new OperationDefinition
			{
				type = OperationType.ShiftRGB,
				num = 23,
				mode = OperationMode.Preview,
				title = AppResources.MenuShiftRGB,
				run_async = true,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSShiftRGB),
				transformImage = new OPDTransformImage(OPIShiftRGB),
				fixedSliders = true,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_ShiftRGB),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_ShiftRGB),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_ShiftRGB),
				xyAdjustable = false
			};
			// This is a Preview entry with xyAdjustable true and two live sliders. Pinch, at num
			// 34, has the same flag layout.
			OperationDefinitionBulge = new OperationDefinition
			{
				type = OperationType.Bulge,
				num = 33,
				mode = OperationMode.Preview,
				title = AppResources.MenuBulge,
				run_async = true,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSBulge),
				transformImage = new OPDTransformImage(OPIBulge),
				fixedSliders = true,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_Bulge),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_Bulge),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_Disabled),
				xyAdjustable = true
			};
			// This mirrors Bulge's configuration. The only differences are its type, num 34, its
			// title and its bound methods.
			OperationDefinitionPinch = new OperationDefinition
			{
				type = OperationType.Pinch,
				num = 34,
				mode = OperationMode.Preview,
				title = AppResources.MenuPinch,
				run_async = true,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSPinch),
				transformImage = new OPDTransformImage(OPIPinch),
				fixedSliders = true,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_Pinch),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_Pinch),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_Disabled),
				xyAdjustable = true
			};
			// Like TestCurves, this takes a literal, non-localized title. All three slider
			// definitions are live here.
			OperationDefinitionTestSCurves = new OperationDefinition
			{
				type = OperationType.TestSCurves,
				num = 36,
				mode = OperationMode.Preview,
				title = "test S Curves",
				run_async = true,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSTestSCurves),
				transformImage = new OPDTransformImage(OPITestSCurves),
				fixedSliders = true,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_TestSCurves),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_TestSCurves),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_TestSCurves),
				xyAdjustable = false
			};
			// This is the second AnalogBlue variant, num 52, with the same flags as its siblings.
			OperationDefinitionAnalogBlue2 = new OperationDefinition
			{
				type = OperationType.AnalogBlue2,
				num = 52,
				mode = OperationMode.Worker,
				title = AppResources.EffectAnalogBlue + " 2",
				run_async = true,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSAnalogBlue2),
				transformImage = new OPDTransformImage(OPIAnalogBlue2),
				fixedSliders = true,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_Disabled),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_Disabled),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_Disabled),
				xyAdjustable = false
			};
			// This is a Preview entry with three live sliders, each bound to an
			// _AddOvaleVignetting method.
			OperationDefinitionAddOvaleVignetting = new OperationDefinition
			{
				type = OperationType.AddOvaleVignetting,
				num = 31,
				mode = OperationMode.Preview,
				title = AppResources.MenuAddOvaleVignetting,
				run_async = true,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSAddOvaleVignetting),
				transformImage = new OPDTransformImage(OPIAddOvaleVignetting),
				fixedSliders = true,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_AddOvaleVignetting),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_AddOvaleVignetting),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_AddOvaleVignetting),
				xyAdjustable = false
			};
			// This is an asynchronous Worker entry with no sliders, at num 10.
			OperationDefinitionAutoLevel = new OperationDefinition
			{
				type = OperationType.AutoLevel,
				num = 10,
				mode = OperationMode.Worker,
				title = AppResources.MenuAutoLevel,
				run_async = true,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSAutoLevel),
				transformImage = new OPDTransformImage(OPIAutoLevel),
				fixedSliders = true,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_Disabled),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_Disabled),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_Disabled),
				xyAdjustable = false
			};
			// This is the first AnalogBlue variant, num 51.
			OperationDefinitionAnalogBlue1 = new OperationDefinition
			{
				type = OperationType.AnalogBlue1,
				num = 51,
				mode = OperationMode.Worker,
				title = AppResources.EffectAnalogBlue + " 1",
				run_async = true,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSAnalogBlue1),
				transformImage = new OPDTransformImage(OPIAnalogBlue1),
				fixedSliders = true,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_Disabled),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_Disabled),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_Disabled),
				xyAdjustable = false
			};
			// This is a Preview entry with two live sliders, bound to the _BrightnessContrast
			// methods, and slider 3 disabled.
			OperationDefinitionBrightnessContrast = new OperationDefinition
			{
				type = OperationType.BrightnessContrast,
				num = 21,
				mode = OperationMode.Preview,
				title = AppResources.MenuBrightnessContrast,
				run_async = true,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSBrightnessContrast),
				transformImage = new OPDTransformImage(OPIBrightnessContrast),
				fixedSliders = true,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_BrightnessContrast),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_BrightnessContrast),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_Disabled),
				xyAdjustable = false
			};
			// This is a synchronous Preview entry with one live slider, bound to
			// OPDSlider1Def_Posterize.
			OperationDefinitionPosterize = new OperationDefinition
			{
				type = OperationType.Posterize,
				num = 27,
				mode = OperationMode.Preview,
				title = AppResources.MenuPosterize,
				run_async = false,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSPosterize),
				transformImage = new OPDTransformImage(OPIPosterize),
				fixedSliders = true,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_Posterize),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_Disabled),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_Disabled),
				xyAdjustable = false
			};
			// This is an asynchronous Preview entry with two live sliders; slider 3 is disabled.
			OperationDefinitionColorize = new OperationDefinition
			{
				type = OperationType.Colorize,
				num = 26,
				mode = OperationMode.Preview,
				title = AppResources.MenuColorize,
				run_async = true,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSColorize),
				transformImage = new OPDTransformImage(OPIColorize),
				fixedSliders = true,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_Colorize),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_Colorize),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_Disabled),
				xyAdjustable = false
			};
			// This is a Worker effect at num 67, the counterpart of Underexpose, with no sliders.
			OperationDefinitionOverexpose = new OperationDefinition
			{
				type = OperationType.Overexpose,
				num = 67,
				mode = OperationMode.Worker,
				title = AppResources.EffectOverexpose,
				run_async = true,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSOverexpose),
				transformImage = new OPDTransformImage(OPIOverexpose),
				fixedSliders = true,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_Disabled),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_Disabled),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_Disabled),
				xyAdjustable = false
			};
			// This is the third AnalogGreen variant, num 56.
			OperationDefinitionAnalogGreen3 = new OperationDefinition
			{
				type = OperationType.AnalogGreen3,
				num = 56,
				mode = OperationMode.Worker,
				title = AppResources.EffectAnalogGreen + " 3",
				run_async = true,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSAnalogGreen3),
				transformImage = new OPDTransformImage(OPIAnalogGreen3),
				fixedSliders = true,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_Disabled),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_Disabled),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_Disabled),
				xyAdjustable = false
			};

			// These are the draw and pan/zoom choices for AddPenDrawing, values 1 and 2. They sit
			// in their own list, apart from the identical ColorPop and FixRedEyes lists.
			SlidersRangeAddPenDrawingAction =
				new List<HSliderDiscreteItem>
				{
					new HSliderDiscreteItem(1, AppResources.SlidersDirectDrawingActionDraw),
					new HSliderDiscreteItem(2, AppResources.SlidersDirectDrawingActionPanZoom)
				};
			// These are the false and true color choices for AddPenDrawing, with the same labels
			// as the AddNoise and ColorPop color lists.
			SlidersRangeAddPenDrawingColor =
				new List<HSliderDiscreteItem>
				{
					new HSliderDiscreteItem(false, AppResources.SlidersAddNoiseColorValueBW),
					new HSliderDiscreteItem(true, AppResources.SlidersAddNoiseColorValueColor)
				};
			// This is a Direct entry like ColorPop and FixRedEyes, but it sets run_async to false
			// and, unlike them, has all three slider definitions live.
			OperationDefinitionAddPenDrawing = new OperationDefinition
			{
				type = OperationType.AddPenDrawing,
				num = 40,
				mode = OperationMode.Direct,
				title = AppResources.MenuAddPenDrawing,
				run_async = false,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSAddPenDrawing),
				transformImage = new OPDTransformImage(OPIAddPenDrawing),
				fixedSliders = false,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_AddPenDrawing),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_AddPenDrawing),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_AddPenDrawing),
				xyAdjustable = true
			};
			// This is a Worker effect at num 47, the lowest num among the sliderless effects that
			// take an Effect title resource.
			OperationDefinitionVintageTinted = new OperationDefinition
			{
				type = OperationType.VintageTinted,
				num = 47,
				mode = OperationMode.Worker,
				title = AppResources.EffectVintageTinted,
				run_async = true,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSVintageTinted),
				transformImage = new OPDTransformImage(OPIVintageTinted),
				fixedSliders = true,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_Disabled),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_Disabled),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_Disabled),
				xyAdjustable = false
			};
			// This is a Worker entry with no sliders or position control. Pinch, in contrast, is a
			// Preview entry with xyAdjustable true.
			OperationDefinitionCenteredPinch = new OperationDefinition
			{
				type = OperationType.CenteredPinch,
				num = 62,
				mode = OperationMode.Worker,
				title = AppResources.EffectCenteredPinch,
				run_async = true,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSCenteredPinch),
				transformImage = new OPDTransformImage(OPICenteredPinch),
				fixedSliders = true,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_Disabled),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_Disabled),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_Disabled),
				xyAdjustable = false
			};
			// This is the second AnalogGreen variant, num 55. It is the last assignment in the
			// constructor, and like every block here it can be moved without affecting the others.
			OperationDefinitionAnalogGreen2 = new OperationDefinition
			{
				type = OperationType.AnalogGreen2,
				num = 55,
				mode = OperationMode.Worker,
				title = AppResources.EffectAnalogGreen + " 2",
				run_async = true,
				fixedSize = true,
				transformSize = new OPDTransformSize(OPSAnalogGreen2),
				transformImage = new OPDTransformImage(OPIAnalogGreen2),
				fixedSliders = true,
				slider1Def = new OPDSlider1Def(OPDSlider1Def_Disabled),
				slider2Def = new OPDSlider2Def(OPDSlider2Def_Disabled),
				slider3Def = new OPDSlider3Def(OPDSlider3Def_Disabled),
				xyAdjustable = false
			};
		}
	}
}
