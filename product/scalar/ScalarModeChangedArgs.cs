using System;

namespace product.scalar
{
  /// <summary>
  /// Carries the scalar mode that is now in force.
  /// </summary>
  public class ScalarModeChangedArgs : EventArgs
  {
    public ScalarModeChangedArgs(ScalarMode mode)
    {
      Mode = mode;
    }

    public ScalarMode Mode { get; private set; }
  }
}
