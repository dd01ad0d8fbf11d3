using Microsoft.Xna.Framework.Input.Touch;

namespace PhotoViewer
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            using (PhotoViewerGame game = new PhotoViewerGame())
            {
                // Set before Run, so mouse clicks count as touches from the first frame.
                TouchPanel.EnableMouseTouchPoint = true;
                game.Run();
            }
        }
    }
}
