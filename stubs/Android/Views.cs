// Stand-in for Xamarin.Android's views and widgets (Android.Views, Android.Widget, Android.Text):
// the views that layouts and the app use, made by the device's layout inflater with the
// (Context, IAttributeSet) constructor.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Device;
using Android.Graphics;
using Android.Text;
using Android.Util;

namespace Android.Text
{
    public class TextChangedEventArgs : EventArgs
    {
    }

    public class AfterTextChangedEventArgs : EventArgs
    {
    }
}

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    public class MotionEvent : Java.Lang.Object
    {
    }

    public class View : Java.Lang.Object
    {
        internal readonly List<View> Children = new List<View>();

        public View(Context context, IAttributeSet attrs = null)
        {
            Context = context;
        }

        public View(IntPtr javaReference, Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public Context Context { get; private set; }
        public int Id { get; set; }
        public ViewStates Visibility { get; set; }
        public string ContentDescription { get; set; }
        public bool IsFocused { get; private set; }
        internal string IdName { get; set; }
        internal string Bindings { get; set; }

        public object WindowToken
        {
            // Returns the view's Context in this stub, unlike Android, which gives a window binder
            // that is null while the view is detached.
            get { return Context; }
        }

        public event EventHandler Click;

        public bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        public bool RequestFocus()
        {
            foreach (var view in Phone.Current.Top?.ContentView?.All() ?? Enumerable.Empty<View>())
                view.IsFocused = false;
            // Always succeeds and clears focus from every view of the top screen, unlike Android,
            // where an unfocusable view refuses focus.
            return IsFocused = true;
        }

        public View FindViewById(int id)
        {
            return All().FirstOrDefault(v => v.Id == id);
        }

        internal IEnumerable<View> All()
        {
            return new[] { this }.Concat(Children.SelectMany(c => c.All()));
        }
    }

    public class ViewGroup : View
    {
        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}

namespace Android.Views.InputMethods
{
    public class InputMethodManager : Java.Lang.Object
    {
        public bool HideSoftInputFromWindow(object windowToken, int flags)
        {
            // True whenever a token is given in this stub, unlike Android, which returns true only
            // if the keyboard was actually hidden.
            return windowToken != null;
        }
    }
}

namespace Android.Widget
{
    using Android.Views;

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class TextView : View
    {
        private string text = string.Empty;

        public TextView(Context context) : base(context)
        {
        }

        public TextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs)
        {
        }

        public TextView(IntPtr javaReference, Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public string Text
        {
            get { return text; }
            set
            {
                value = value ?? string.Empty;
                // Setting the same text fires no events in this stub, unlike Android, which raises
                // the text-change callbacks on every set.
                if (value == text)
                    return;
                text = value;
                TextChanged?.Invoke(this, new TextChangedEventArgs());
                AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs());
            }
        }

        public string Hint { get; set; }
        public Typeface Typeface { get; private set; }
        internal bool IsPassword { get; set; }

        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;

        public void SetTypeface(Typeface tf, TypefaceStyle style)
        {
            Typeface = tf.WithStyle(style);
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class Button : TextView
    {
        public Button(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class CheckedTextView : TextView
    {
        public CheckedTextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class CompoundButton : Button
    {
        private bool isChecked;

        public CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public bool Checked
        {
            get { return isChecked; }
            set
            {
                if (isChecked == value)
                    return;
                isChecked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs());
            }
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public class CheckedChangeEventArgs : EventArgs
        {
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class SeekBar : View
    {
        private int progress;

        public SeekBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public int Progress
        {
            get { return progress; }
            set
            {
                if (progress == value)
                    return;
                progress = value;
                ProgressChanged?.Invoke(this, new ProgressChangedEventArgs());
            }
        }

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        public class ProgressChangedEventArgs : EventArgs
        {
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public enum ToastLength
    {
        Short,
        Long
    }

    public class Toast : Java.Lang.Object
    {
        private readonly string text;

        private Toast(string text)
        {
            this.text = text;
        }

        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            return new Toast(text);
        }

        public void Show()
        {
            // The text is only recorded in the phone's toast list, and the duration is ignored,
            // unlike Android, which displays it.
            Phone.Current.Toasts.Add(text);
        }
    }
}
