/*
 * Plain data holders for running an image operation. OperationDefinition describes an operation:
 * its type, mode, title, async flag, sizing transforms and three slider definitions. EngineArgs
 * carries engine settings and offers preset methods that overwrite all its fields at once.
 * OperationArgs carries up to three untyped slider values, an x/y point and a PSBitmap.
 */
using System;
using System.Windows;
using DraraRio.Media.Imaging;

namespace DraraRio.PhotoStudio
{
    public class OperationDefinition
    {
        public OperationType type;
        public int num;
        public OperationMode mode;
        public string title;
        public bool run_async;

        public bool fixedSize;
        public OPDTransformSize transformSize;
        public OPDTransformImage transformImage;

        public bool fixedSliders;
        public OPDSlider1Def slider1Def;
        public OPDSlider2Def slider2Def;
        public OPDSlider3Def slider3Def;
        public bool xyAdjustable;

    }

    public class EngineArgs
    {
        public int step;
        public bool quickanddirty;
        public bool portion;
        public double zoom;
        public bool uithread;

        /// <summary>
        /// The default state has step 0, while every Enter* preset sets step to 1, so step 0 shows
        /// that no preset has been applied yet.
        /// </summary>
        public EngineArgs()
        {
            step = 0;
            quickanddirty = false;
            portion = false;
            zoom = 1.0;
            uithread = true;
        }

        /// <summary>
        /// Every preset resets zoom to 1.0 and uithread to true, discarding earlier changes to
        /// them; this one leaves quickanddirty and portion off.
        /// </summary>
        public void EnterWorkerMode()
        {
            step = 1;
            quickanddirty = false;
            portion = false;
            zoom = 1.0;
            uithread = true;
        }
        public void EnterPreviewMode()
        {
            step = 1;
            quickanddirty = true;
            portion = true;
            zoom = 1.0;
            uithread = true;
        }
        /// <summary>
        /// Sets exactly the same values as EnterPreviewMode, so the two presets behave identically.
        /// </summary>
        public void EnterDirectMode()
        {
            step = 1;
            quickanddirty = true;
            portion = true;
            zoom = 1.0;
            uithread = true;
        }
        /// <summary>
        /// Differs from the preview preset only in keeping quickanddirty false.
        /// </summary>
        public void EnterThumbMode()
        {
            step = 1;
            quickanddirty = false;
            portion = true;
            zoom = 1.0;
            uithread = true;
        }
    }

    public class OperationArgs
    {
        public Object slider1;
        public Object slider2;
        public Object slider3;
        public double x;
        public double y;
        public PSBitmap bmp;

        /// <summary>
        /// Every constructor sets x and y to -1; slider values that are not passed stay null.
        /// </summary>
        public OperationArgs()
        {
            this.x = -1;
            this.y = -1;
        }

        public OperationArgs(object value1)
        {
            this.slider1 = value1;
            this.x = -1;
            this.y = -1;
        }
        public OperationArgs(object value1, object value2)
        {
            this.slider1 = value1;
            this.slider2 = value2;
            this.x = -1;
            this.y = -1;
        }
        public OperationArgs(object value1, object value2, object value3)
        {
            this.slider1 = value1;
            this.slider2 = value2;
            this.slider3 = value3;
            this.x = -1;
            this.y = -1;
        }
    }
}
