/*
 * Holds one method per Android widget or binding interface, and each method only touches an event,
 * property or constructor that MvvmCross reaches by reflection during data binding. Because these
 * members are referenced here, a linker that strips unreferenced members keeps them in the app.
 * Nothing in the shown code calls these methods.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Input;
using Android.Widget;
using Android.Views;
using Android.App;
using MvvmCross.Platform.IoC;
using Android.Text;

namespace TellaVan.Droid
{
	public class LinkerPleaseInclude 
	{
	    public void Include(Button button)
		{
			button.Click += (s, e) => {
				// Appending an empty string reads and writes Text, so both its getter and its
				// setter stay referenced.
				button.Text = button.Text + "";
			};
		}

		public void Include(CheckBox checkBox)
		{
			checkBox.CheckedChange += (object sender, CompoundButton.CheckedChangeEventArgs args) => {
				// Assigning the negated Checked back to itself references both its getter and its
				// setter.
				checkBox.Checked = !checkBox.Checked;
			};
		}

		public void Include(Switch @switch)
		{
			@switch.CheckedChange += (object sender, CompoundButton.CheckedChangeEventArgs args) => {
				@switch.Checked = !@switch.Checked;
			};
		}

		public void Include(View view)
		{
			view.Click += (s, e) => {
				view.ContentDescription = view.ContentDescription + "";
			};
		}

		public void Include(TextView text)
		{
			text.AfterTextChanged += (object sender, AfterTextChangedEventArgs args) => {
				text.Text = text.Text + "";
			};

			text.Hint = text.Hint + "";
		}

		public void Include(CheckedTextView text)
		{
			text.TextChanged += (object sender, TextChangedEventArgs args) => {
				text.Text = text.Text + "";
			};
			text.Hint = text.Hint + "";
		}

		public void Include(CompoundButton cb)
		{
			cb.CheckedChange += (sender, args) => {
				cb.Checked = !cb.Checked;
			};
		}

		public void Include(SeekBar sb)
		{
			sb.ProgressChanged += (sender, args) => 
			{
				sb.Progress = sb.Progress + 1;
			};
		}

		public void Include(Activity act)
		{			
			act.Title = act.Title + "";
		}

		public void Include(INotifyCollectionChanged changed)
		{
			changed.CollectionChanged += (s, e) =>
			{
				// Reading every property of the event arguments into a local keeps each of their
				// getters referenced.
				var test = 
					e.Action + "" + 
					e.NewItems + "" +
					e.NewStartingIndex + "" +
					e.OldItems + "" +
					e.OldStartingIndex;                    
			};
		}

	    public void Include(ICommand command)
	    {
	        command.CanExecuteChanged += (s, e) =>
	        {
	            // This references CanExecuteChanged, CanExecute and Execute, the members that
	            // command bindings use.
	            if (command.CanExecute(null))
	                command.Execute(null);
	        };
	    }

	    public void Include(MvxPropertyInjector injector)
	    {
	        // Creating the injector references its parameterless constructor.
	        injector = new MvxPropertyInjector();
	    }

        public void Include(INotifyPropertyChanged changed)
        {
            changed.PropertyChanged += (sender, e) =>
            {
                var test = e.PropertyName;
            };
        }
	}
}
