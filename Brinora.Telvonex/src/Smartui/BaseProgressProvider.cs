/*
 * Base for progress sources: subclasses report total and current steps and call OnProgressChanged,
 * which notifies only when listeners exist.
 */
using Brinora.Telvonex.Logging;

namespace Brinora.Telvonex.Smartui
{
	public abstract class BaseProgressProvider : ISmartProgressProvider
  {
    public event SmartProgressEventHandler ProgressChanged;
  
    protected void OnProgressChanged() {
      if( ProgressChanged != null )
        ProgressChanged( this, SmartEventArgs.Empty );
    }
  
    public abstract int TotalSteps { get; }
    public abstract int CurStep { get; }
	}
}
