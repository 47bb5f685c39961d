namespace DRATEVEX.BaseMeter.View.RegisterEditControls
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>Shows the value of a register that holds ids, keys or certificates, read-only and selectable.</summary>
    public class RegisterActionsControl : UserControl
    {
        public RegisterActionsControl(RegisterValue register)
        {
            // A read-only TextBox lets the value be selected and copied. MaxWidth with wrapping
            // keeps long keys from widening the list.
            this.Content = new TextBox
            {
                Text = register.Value,
                IsReadOnly = true,
                TextWrapping = TextWrapping.Wrap,
                MaxWidth = 400,
            };
        }
    }
}
