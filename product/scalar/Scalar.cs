/*
 * Defines the types scalar navigation passes around; Navigate returns an IScalarNavigator, so a
 * caller can keep whichever navigator each command hands back.
 */
namespace product.scalar
{
  public interface IScalarNavigator
  {
    IScalarNavigator Navigate(ScalarCommand command, uint scancode, int repeat);
    void Update(uint scancode);
  }

  public enum ScalarMode
  {
    /// <summary>
    /// Being first, Unknown is the default value of any unset ScalarMode.
    /// </summary>
    Unknown,
    PC,
    Game
  }

  public enum ScalarPlatform
  {
    Unknown, Nisene, Vespoli
  }

  public enum ScalarGameMenuItem
  {
    Invalid,
    PCMode,
    Brightness,
    Volume,
    Contrast,
    WhitePoint,
    RestoreDefault
  }

  public enum ScalarGameState
  {
    MenuOff,
    MenuOn,
    Adjust,
    GameOff
  }

  public enum ScalarCommand
  {
    Select,
    Exit,
    Plus,
    Minus
  }
  
  public delegate void ScalarModeChangedEventHandler(object sender, ScalarModeChangedArgs e);
}
