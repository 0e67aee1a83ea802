/*
 * TextView that loads its font from the app's assets, at the path given by the custom typeface
 * attribute in layout XML, and keeps the style (bold, italic) the view already has. Only the
 * constructor that takes attributes reads that path. The other constructors reach Initialize with
 * fontPath null and keep the default font.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using System.Text;
using Android.Content.Res;
using TellaVan.Droid;

namespace TellaVan.Droid
{
    public class TypefaceTextView : TextView
    {
        private string fontPath;

        public TypefaceTextView(Context context) : base(context)
        {
            Initialize();
        }

        public TypefaceTextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            TypedArray typedArray = Context.ObtainStyledAttributes(attrs, Resource.Styleable.Typeface, 0, 0);

            try
            {
                fontPath = typedArray.GetString(Resource.Styleable.Typeface_typeface);
            }
            finally
            {
                // Recycle runs in finally, so the styled-attribute array is returned even if
                // reading it throws.
                typedArray.Recycle();
            } 

            Initialize();
        }

        public TypefaceTextView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }

        public TypefaceTextView(IntPtr javaReference, JniHandleOwnership handle) : base(javaReference, handle)
        {
            Initialize();
        }

        private void Initialize()
        {
            // Without a typeface attribute the view keeps its default font.
            if (string.IsNullOrEmpty(fontPath))
                return;

            Android.Graphics.Typeface customFont = Android.Graphics.Typeface.CreateFromAsset(Context.Assets, fontPath);

            // Typeface is null when no font has been set yet, and Normal style is used then.
            if (Typeface != null)
            {
                SetTypeface(customFont, Typeface.Style);
            }
            else
            {
                SetTypeface(customFont, Android.Graphics.TypefaceStyle.Normal);
            }
        }
    }
}
