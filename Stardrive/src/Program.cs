namespace Stardrive
{
    /// <summary>
    /// The main class.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            // Runs the game loop until exit, and the using block disposes the game and its
            // graphics resources afterwards.
            using (var game = new StardriveGame())
                game.Run();
        }
    }
}
