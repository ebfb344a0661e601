using Brinora.Telvonex.Resources;

namespace Brinora.Telvonex.Component.MoTalk
{
	class Resources
	{
		public Resources()
		{}
	}

	class ImageResources : AbstractImageResources
	{
		#region package var
		private static readonly string ICON_PACKAGE;
		#endregion

		#region static member vars
		
		private static ImageResources gInstance;
		
		#endregion

		#region static constructor
		static ImageResources()
		{
			ICON_PACKAGE = typeof(Resources).FullName + ".images.";
		}
		#endregion

		#region static member function
		public static ImageResources INSTANCE
		{	get	
			{ 
				if (gInstance == null)
					gInstance = new ImageResources ();

				return gInstance;
			}
		}

		#endregion

		private ImageResources()
		{
		}

		protected override void Initialize()
		{
			Add ("_ICON", ICON_PACKAGE + "_icon.png");
			Add ("CALL_RECORD_ENTRY", ICON_PACKAGE + "call_record.png");
			Add ("CALL", ICON_PACKAGE + "call.png");
		}
	}

	class StringResources : AbstractStringResources
	{
		#region static member vars
		
		private static StringResources gInstance;
		
		#endregion

		#region static member function
		public static StringResources INST	
		{	get 
			{ 
				if (gInstance == null)
					gInstance = new StringResources ();

				return gInstance;
			}
		}
		#endregion

		private StringResources()
		{
		}

		protected override void Initialize()
		{
		}
	}



}
