/*
 * Supplies the single string resource instance, created lazily through INST. Apart from the empty
 * Initialize step, it takes all its behavior from AbstractStringResources.
 */
using System.Resources;

using Brinora.Telvonex.Util;
using Brinora.Telvonex.Resources;

namespace Brinora.Telvonex.Core
{
	class StringResources : AbstractStringResources
	{
		//*******************************************************************************
		// public static functions
		//*******************************************************************************
		static private StringResources gInstance = null;
		public static StringResources INST
		{
			get 
			{
				// The first access creates the instance and later calls return the same one. The
				// private constructor stops other code from making another.
				if (gInstance == null)
					gInstance = new StringResources();
				return gInstance;
			}
		}

		//*******************************************************************************
		// Constructors
		//*******************************************************************************
		private StringResources()
		{
		}

		//*******************************************************************************
		// abstract functions implementation
		//*******************************************************************************
		protected override void Initialize() 
		{
		}
	}
}
