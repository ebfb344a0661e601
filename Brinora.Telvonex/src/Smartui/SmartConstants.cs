/*
 * Groups five integer constants for the Smartui namespace; nothing in the class changes or reads
 * state.
 */
namespace Brinora.Telvonex.Smartui
{
	public class SmartConstants
	{
        public const int MOUSE_MOVED_THRESHHOLD = 8;
        public const int DEFAULT_SLIDING_FACTOR = 4;
        public const int DEFAULT_MIN_SLIDING_SPEED_FACTOR = 50;

        public const int DEFAULT_SLIDING_INTERVAL = 12;
        public const int DEFAULT_SLIDING_TIME = 250;

        /// <summary>
        /// Instances hold no state, since C# constants are read through the type name.
        /// </summary>
        public SmartConstants()
		{

		}	    
	}
}
