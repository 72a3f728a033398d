/*
 * Runs an image operation on a thumbnail as a chain of passes, along with several step-based
 * filter algorithms and the queue's events. StartThumbOperation keeps calling the operation's size
 * and image transforms, each time feeding the last output back in as the next input. It advances
 * engine.step until the image transform returns true. The OPS methods return an output size and
 * their OPI partners fill the bitmap, both branching on engine.step, so one operation can be split
 * into several passes.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using Microsoft.Phone.Info;
using System.IO.IsolatedStorage;
using DraraRio.Media.Imaging;

namespace DraraRio.PhotoStudio
{
	public partial class BitmapQueue
	{

		/// <summary>
		/// Sets the shared worker fields and operationMode for the whole run and clears them
		/// afterwards. It returns true whatever the passes report, and an operation whose image
		/// transform never returns true keeps it looping forever.
		/// </summary>
		public bool StartThumbOperation(out PSBitmap dstbmp, PSBitmap srcbmp, OperationDefinition operation, double zoomFromOriginal)
		{
			bool done = false;
			workerOperation = operation;
			workerEngine = new EngineArgs(); 

			workerEngine.EnterThumbMode();
			workerEngine.zoom = zoomFromOriginal;
			workerArguments = new OperationArgs();

			operationMode = OperationMode.Worker;  
			IntSize bmpsize;
			dstbmp = srcbmp;
			while (!done)
			{
				srcbmp = dstbmp;
				// The size is computed from the previous pass's output, so a pass may resize the
				// image before the next one.
				bmpsize = this.workerOperation.transformSize(srcbmp, workerEngine, workerArguments);
				dstbmp = new PSBitmap(bmpsize.Width, bmpsize.Height);  
				done = this.workerOperation.transformImage(dstbmp,  srcbmp, workerEngine, workerArguments);  
				// The step is advanced after each pass, so the next pass in the loop sees the
				// following step value.
				workerEngine.step++;
				 
			}
			operationMode = OperationMode.None; 
			workerOperation = null; 

			return true;
		}

		#region Algorithms

		private static bool OPIAddPenDrawing(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine,  OperationArgs args)
		{ 
			double transparency = (double)args.slider2 / 100;
			Color penColor = (Color)args.slider3;
			// The brush is scaled against the thumbnail zoom and rounded to an integer, for
			// example zoom 2 gives 24 and zoom 0.5 gives 96.
			int brushSize = Convert.ToInt32(48 / engine.zoom);

			int offset_x = Convert.ToInt32(args.x );
			int offset_y = Convert.ToInt32(args.y );

			// A negative offset on either axis leaves the image unchanged, copying the source
			// instead of drawing.
			if(offset_x < 0 || offset_y < 0)
				dstbmp.PSOIIdentity(srcbmp);
			else dstbmp.PSOIAddPenDrawing(srcbmp, engine.uithread,  transparency, penColor, offset_x, offset_y, brushSize);
							
			return true;

		}
		#endregion

		
			//Special algorithms below: 


		#region Vintage Tinted 
		private static IntSize OPSVintageTinted(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
		{

			int step = engine.step;
			if (step == 1)
			{
				return OPSMultiplicativeTinted(srcbmp, engine, args);
			}
			else { return OPSIdentity(srcbmp, engine, args); };
		}

		private static bool OPIVintageTinted(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
		{

			int step = engine.step;
			if (step == 1)
			{
				// The caller's args are ignored here and a fixed argument of 36 is used, while the
				// size side still passes the caller's args.
				OPIMultiplicativeTinted(dstbmp, srcbmp, engine, new OperationArgs(36d));
				return true;
			}
			else
			{
				OPIIdentity(dstbmp, srcbmp, null, null);
				return true;
			}
		}
		#endregion 


		#region Centered Pinch
		  
		private static IntSize OPSCenteredPinch(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
		{
			int step = engine.step;
			if (step == 1)
			{
				return OPSIdentity(srcbmp, engine, args);
			}
			else { return OPSIdentity(srcbmp, engine, args); };
		}

		/// <summary>
		/// Both branches return true, so the loop ends after one pass, and the pinch runs only when
		/// that pass is step 1.
		/// </summary>
		private static bool OPICenteredPinch(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
		{
			int step = engine.step;
			if (step == 1)
			{
				
				args = new OperationArgs( 15d, 30d);
				// The source bitmap is attached to the args as well as passed directly.
				args.bmp = srcbmp;
				OPIPinch(dstbmp, srcbmp, engine, args);  
				return true;
			}
			else
			{
				OPIIdentity(dstbmp, srcbmp, null, null);
				return true;
			}
		}
	 
		#endregion  
		
 
		#region AnalogGreen2 
		private static IntSize OPSAnalogGreen2(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
		{

			int step = engine.step;
			if (step == 1)
			{
				return OPSIdentity(srcbmp, engine, args);
			}
			else { return OPSIdentity(srcbmp, engine, args); };
		}

		/// <summary>
		/// Steps 1 to 5 return false to keep the loop running, and step 6 returns true to end it,
		/// so a full run takes six passes. All of them keep the image size, because OPSAnalogGreen2
		/// always uses the identity size.
		/// </summary>
		private static bool OPIAnalogGreen2(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
		{
			int step = engine.step;

			if (step == 1)
			{
				dstbmp.PSOIAddRGB(srcbmp, -0.06, 0d, 0d); 
				return false;
			}
			 else if (step == 2)
			{
				dstbmp.PSOIAdvShiftRGB(srcbmp, 2, 0d, 200d / 255d, 0d, 1d);
				return false;
			}
			 else if (step == 3)
			{
				dstbmp.PSOIAdvShiftRGB(srcbmp, 0, 40d / 255d,220d / 255d, 0d, 245d/255d);
				return false; 
			}
			 else if (step == 4)
			{
				OPIBoxblur(dstbmp, srcbmp, engine, new OperationArgs(2d, null, null));
				return false;
			}
			 else if (step == 5)
			{
				dstbmp.PSOIAddNoise(srcbmp, 0.15, false);
				return false;
			}
			 else if (step == 6)
			{
				OPIAddOvaleVignetting(dstbmp, srcbmp, engine, new OperationArgs(85d, 90d, Colors.Black));
				return true;
			}
			else
			{
				OPIIdentity(dstbmp, srcbmp, null, null);
				return true;
			}
		}
		 
		#endregion 
		
		 



	 
		public event WorkerOperationCompletedHandler WorkerOperationCompleted;

		public event QueueChangedHandler QueueChanged;

		public event CurrentBitmapChangedHandler CurrentBitmapChanged;
	}
 
}
