/*
 * Base for routing keys. Equals and GetHashCode are sealed and delegate to the subclass, so null
 * and non-RouteInfo objects never compare equal.
 */
namespace Brinora.Telvonex.Net
{
	public abstract class RouteInfo
	{
		protected RouteInfo()
		{
		}

		public sealed override bool Equals(object obj)
		{
			RouteInfo info = obj as RouteInfo;
			return info != null && this.IsSameRouteInfo(info);
		}

		public sealed override int GetHashCode()
		{
			return this.GetRouteHashcode();
		}

		public abstract Protocal Protocal {get;}
        /// <summary>
        /// Implementations must keep this consistent with GetRouteHashcode for hashed lookups.
        /// </summary>
        protected abstract bool IsSameRouteInfo(RouteInfo info);
        protected abstract int GetRouteHashcode();
	}
}
