namespace Blur.CommandLineControl
{
    public interface IUserResponse
    {
        void Show(string response);
    }
}
