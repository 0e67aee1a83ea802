/*
 * Lets MvvmCross bindings drive a view's visibility from a bool: true shows the view, false hides
 * it but the view keeps its layout space.
 */
using System;
using System.Globalization;
using Android.Util;
using Android.Views;
using MvvmCross.Platform.Converters;
using MvvmCross.Platform.UI;

namespace TellaVan.Droid
{
    public class BoolToVisibilityConverter : MvxValueConverter<bool, ViewStates>    
    {
        protected override ViewStates Convert(bool value, Type targetType, object parameter, CultureInfo culture)
        {
            return value ? ViewStates.Visible : ViewStates.Invisible;
        }
    }
}
