/*
 * Declares the window creation and display calls that an implementing class provides.
 */
namespace Manager.Operations
{
    interface IWindowService
    {
        public void CreateWindow();
        public void ShowWindow();
    }
}
