namespace Puzzwords // let's just call it all Puzzwords
{
    public enum GameState
    {
        /// <summary>
        /// Members follow the order a session moves through, ending at Quit.
        /// </summary>
        Initialize,     // first state, initiate a few low load things so first screen can display
        Begin,          // second state, menu screen 1: main menu, 
        GameStarted,    // third state, active screen, 
        GameEnded,      // fourth state, 
        NetworkLobby,   // networked game waiting state/setup page,
        Quit             // called when the game is to be exited.
    }

}
