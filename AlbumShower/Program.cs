using Microsoft.Xna.Framework.Input.Touch;

namespace AlbumShower
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            using (AlbumShowerGame game = new AlbumShowerGame())
            {
                // Set before Run, so mouse clicks count as touches from the first frame.
                TouchPanel.EnableMouseTouchPoint = true;
                game.Run();
            }
        }
    }
}
