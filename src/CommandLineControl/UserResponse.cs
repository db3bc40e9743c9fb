using System.Windows.Forms;

namespace Blur.CommandLineControl
{
    /// <summary>
    /// Shows a command's result to the user in a message box.
    /// </summary>
    public class UserResponse : IUserResponse
    {
        public void Show(string response)
        {
            MessageBox.Show(response, "Blur");
        }
    }
}
