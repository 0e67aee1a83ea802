using System;

namespace Galnolio.MvvmCross.Core
{
    /// <summary>
    /// Platform alert service. The ShowAlert overloads differ only in which parts are given: title,
    /// message, cancel and accept texts, and the actions run when a button is pressed. A dictionary
    /// overload takes any number of buttons, each text mapped to its action, plus optional positive
    /// and negative buttons. ShowTextAlert shows an alert with a text field and passes the typed
    /// text to textChanged. Callers cannot tell from this contract whether the calls block, or
    /// which thread runs the actions, so any action that updates bound state should move that work
    /// to the UI thread itself, for example through RunOnMainThread. Null actions and texts are
    /// passed through as given. Whether a platform accepts them is up to its implementation.
    /// </summary>
    public interface INotificator
    {
        /// <summary>
        /// Shows the alert.
        /// </summary>
        /// <param name="message">Message.</param>
        void ShowAlert(string message);

        /// <summary>
        /// Shows the alert.
        /// </summary>
        /// <param name="title">Title.</param>
        /// <param name="message">Message.</param>
        void ShowAlert(string title, string message);

        /// <summary>
        /// Shows the alert.
        /// </summary>
        /// <param name="title">Title.</param>
        /// <param name="message">Message.</param>
        /// <param name="btnCancel">Button cancel text.</param>
        /// <param name="cancelAction">Can action.</param>
        void ShowAlert(string title, string message, string btnCancel, Action cancelAction);

        /// <summary>
        /// Shows the alert.
        /// </summary>
        /// <param name="title">Title.</param>
        /// <param name="message">Message.</param>
        /// <param name="btnCancel">Button cancel text.</param>
        /// <param name="btnAccept">Button accept text.</param>
        /// <param name="cancelAction">Can action.</param>
        /// <param name="acceptAction">Accept action.</param>
        void ShowAlert(string title, string message, string btnCancel, string btnAccept, Action cancelAction, Action acceptAction);

        /// <summary>
        /// Shows the alert.
        /// </summary>
        /// <param name="title">Title.</param>
        /// <param name="message">Message.</param>
        /// <param name="buttons">Buttons collection(button - text, value - action)</param>
        /// <param name="positive"> Positive button </param>
        /// <param name="negative"> Negative button </param>
        void ShowAlert(string title, string message, System.Collections.Generic.Dictionary<string, Action> buttons, Tuple<string, Action> positive = null, Tuple<string, Action> negative = null);

        /// <summary>
        /// Shows the alert.
        /// </summary>
        /// <param name="message">Message.</param>
        /// <param name="btnCancel">Button cancel text.</param>
        /// <param name="cancelAction">Cancel action.</param>
        void ShowAlert(string message, string btnCancel, Action cancelAction);

        /// <summary>
        /// Shows the alert.
        /// </summary>
        /// <param name="message">Message.</param>
        /// <param name="btnCancel">Button cancel text.</param>
        /// <param name="btnAccept">Button accept text.</param>
        /// <param name="cancelAction">Cancel action.</param>
        /// <param name="acceptAction">Accept action.</param>
        void ShowAlert(string message, string btnCancel, string btnAccept, Action cancelAction, Action acceptAction);

        /// <summary>
        /// Shows the text alert.
        /// </summary>
        /// <param name="message">Message.</param>
        /// <param name="textChanged">Text changed action.</param>
        void ShowTextAlert(string message, Action<string> textChanged);

        /// <summary>
        /// Shows the text alert.
        /// </summary>
        /// <param name="title">Title.</param>
        /// <param name="message">Message.</param>
        /// <param name="textChanged">Text changed action.</param>
        void ShowTextAlert(string title, string message, Action<string> textChanged);

        /// <summary>
        /// Shows the text alert.
        /// </summary>
        /// <param name="title">Title.</param>
        /// <param name="message">Message.</param>
        /// <param name="btnCancel">Button cancel text.</param>
        /// <param name="cancelAction">Cancel action.</param>
        /// <param name="textChanged">Text changed action.</param>
        void ShowTextAlert(string title, string message, string btnCancel, Action cancelAction, Action<string> textChanged);

        /// <summary>
        /// Shows the text alert.
        /// </summary>
        /// <param name="title">Title.</param>
        /// <param name="message">Message.</param>
        /// <param name="btnCancel">Button cancel text.</param>
        /// <param name="btnAccept">Button accept text.</param>
        /// <param name="cancelAction">Cancel action.</param>
        /// <param name="acceptAction">Accept action.</param>
        /// <param name="textChanged">Text changed action.</param>
        void ShowTextAlert(string title, string message, string btnCancel, string btnAccept, Action cancelAction, Action acceptAction, Action<string> textChanged);

        /// <summary>
        /// Shows the text alert.
        /// </summary>
        /// <param name="message">Message.</param>
        /// <param name="btnCancel">Button cancel text.</param>
        /// <param name="cancelAction">Cancel action.</param>
        /// <param name="textChanged">Text changed action.</param>
        void ShowTextAlert(string message, string btnCancel, Action cancelAction, Action<string> textChanged);

        /// <summary>
        /// Shows the text alert.
        /// </summary>
        /// <param name="message">Message.</param>
        /// <param name="btnCancel">Button cancel text.</param>
        /// <param name="btnAccept">Button accept text.</param>
        /// <param name="cancelAction">Cancel action.</param>
        /// <param name="acceptAction">Accept action.</param>
        /// <param name="textChanged">Text changed action.</param>
        void ShowTextAlert(string message, string btnCancel, string btnAccept, Action cancelAction, Action acceptAction, Action<string> textChanged);
    }
}
