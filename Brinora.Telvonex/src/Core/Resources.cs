/*
 * Declares an empty class whose full type name ImageResources uses as the root of its image
 * resource path.
 */
using Brinora.Telvonex;
using Brinora.Telvonex.Resources;
namespace Brinora.Telvonex.Core
{
	class Resources
	{
		public Resources()
		{
		}
	}
}
