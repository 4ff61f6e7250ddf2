/*
 * Lazily loads and caches the WPF images and background brushes used by the stack, dashboard,
 * account and misc views. Each image property passes its backing field by reference to
 * GetImageSource, which builds a BitmapImage from a pack URI on first access and stores it in that
 * field. GetImage and GetColor map a ZoominResourceRef to one of these images or brushes by its
 * Group, cycling through the stack arrays by Index.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Vallenex.Core.Common.Helper;
using Bratatra.Core.Helper;
using Vallenex.Core.Common.Model;


namespace BelvoNor.Resources
{
    public static class Assets
    {
        #region Fields

		/// <summary>
		/// These are the backing caches for the image properties below. Each stays null until its
		/// property is first read, and because the fields are public, setting one back to null
		/// makes the next read load the image again.
		/// </summary>
		public static ImageSource _img_stack_company1;
		public static ImageSource _img_stack_company2;
		public static ImageSource _img_stack_company3;
		public static ImageSource _img_stack_company4;
		public static ImageSource _img_stack_company5;
		public static ImageSource _img_stack_company6;
		/// <summary>
		/// This array is built once from the six company images and holds whatever those properties
		/// returned at that moment, so a null left by a failed load stays in the array.
		/// </summary>
		public static ImageSource[] _img_stack_companies;
		public static ImageSource _img_stack_people1;
		public static ImageSource[] _img_stack_peoples;
		public static ImageSource _img_stack_about;
		
		/// <summary>
		/// This is the palette for Directory backgrounds, created on the first read of StackColors.
		/// </summary>
		private static Brush[] _color_stack;

        public static ImageSource _img_dashboard_priority;
		public static ImageSource _img_dashboard_think;
        public static ImageSource _img_dashboard_done;
        public static ImageSource _img_dashboard_other;
        public static ImageSource _img_dashboard_logo;
        public static ImageSource _img_dashboard_close;
        public static ImageSource _img_dashboard_warning;
		public static ImageSource _img_dashboard_othermailicon;
		public static ImageSource _img_dashboard_refreshicon;
		public static ImageSource _img_dashboard_coinicon;
	    public static ImageSource _img_dashboard_signouticon;

	    public static ImageSource _img_account_exchange;
	    public static ImageSource _img_account_other;

	    public static ImageSource _img_misc_addstack;

        #endregion

        #region Stack

        public static ImageSource StackCompanyImg1 => GetImageSource(ref _img_stack_company1, "/Resources/Assets/Stack/Company/Company_01.png");
        public static ImageSource StackCompanyImg2 => GetImageSource(ref _img_stack_company2, "/Resources/Assets/Stack/Company/Company_02.png");
        public static ImageSource StackCompanyImg3 => GetImageSource(ref _img_stack_company3, "/Resources/Assets/Stack/Company/Company_03.png");
        public static ImageSource StackCompanyImg4 => GetImageSource(ref _img_stack_company4, "/Resources/Assets/Stack/Company/Company_04.png");
        public static ImageSource StackCompanyImg5 => GetImageSource(ref _img_stack_company5, "/Resources/Assets/Stack/Company/Company_05.png");
        public static ImageSource StackCompanyImg6 => GetImageSource(ref _img_stack_company6, "/Resources/Assets/Stack/Company/Company_06.png");
        /// <summary>
        /// The array is cached after the first read, so later reads return the same instance and do
        /// not load the images again.
        /// </summary>
        public static ImageSource [] StackCompanyImages => _img_stack_companies ?? 
            (_img_stack_companies = new[]
              {
	              StackCompanyImg1,
				  StackCompanyImg2,
				  StackCompanyImg3,
				  StackCompanyImg4,
				  StackCompanyImg5,
				  StackCompanyImg6,
              });

	    public static ImageSource StackPeopleImg1 => GetImageSource(ref _img_stack_people1, "/Resources/Assets/Stack/People/People_01.png");
        public static ImageSource [] StackPeopleImages => _img_stack_peoples ??
	        (_img_stack_peoples = new[]
		        {
			        StackPeopleImg1,
		        });

		public static ImageSource StackAboutImg => GetImageSource(ref _img_stack_about, "/Resources/Assets/Stack/AboutStack.png");

        /// <summary>
        /// There are four brushes, and GetColor picks one by Index modulo 4.
        /// </summary>
        public static Brush [] StackColors => _color_stack ??
	        (_color_stack = new Brush[]
	            {
		            new SolidColorBrush(Color.FromRgb(255, 250, 213)),
		            new SolidColorBrush(Color.FromRgb(201, 168, 226)),
		            new SolidColorBrush(Color.FromRgb(125, 210, 235)),
		            new SolidColorBrush(Color.FromRgb(159, 230, 218)),
	            });

        #endregion

        #region Dashboard

        public static ImageSource DashboardPriorityImg => GetImageSource(ref _img_dashboard_priority, "/Resources/Assets/Dashboard/PriorityBox.png");
		public static ImageSource DashboardThinkImg => GetImageSource(ref _img_dashboard_think, "/Resources/Assets/Dashboard/ThinkBox.png");
        public static ImageSource DashboardDoneImg => GetImageSource(ref _img_dashboard_done, "/Resources/Assets/Dashboard/DoneBox.png");
        public static ImageSource DashboardOtherImg => GetImageSource(ref _img_dashboard_other, "/Resources/Assets/Dashboard/OtherBox.png");
        public static ImageSource DashboardLogoImg => GetImageSource(ref _img_dashboard_logo, "/Resources/Assets/Dashboard/zoomin-logo.png");
        public static ImageSource CloseButton => GetImageSource(ref _img_dashboard_close, "/Resources/Assets/Dashboard/close.png");
        public static ImageSource WarningIcon => GetImageSource(ref _img_dashboard_warning, "/Resources/Assets/Dashboard/warning.png");
		public static ImageSource OtherMailIcon => GetImageSource(ref _img_dashboard_othermailicon, "/Resources/Assets/Dashboard/mail.png");
	    public static ImageSource RefreshIcon => GetImageSource(ref _img_dashboard_refreshicon, "/Resources/Assets/Dashboard/refresh.png");
	    public static ImageSource CoinIcon => GetImageSource(ref _img_dashboard_coinicon, "/Resources/Assets/Dashboard/coin.png");
	    public static ImageSource SignoutIcon => GetImageSource(ref _img_dashboard_signouticon, "/Resources/Assets/Dashboard/signout.png");
        #endregion

        #region Account

        public static ImageSource AccountExchangeImg => GetImageSource(ref _img_account_exchange, "/Resources/Assets/Account/exchange.png");
        public static ImageSource AccountOtherImg => GetImageSource(ref _img_account_other, "/Resources/Assets/Account/other.png");

        #endregion

        #region Misc

		public static ImageSource MiscAddStackImg => GetImageSource(ref _img_misc_addstack, "/Resources/Assets/Misc/AddStack.png");

        #endregion

        /// <summary>
        /// Gets or creates an image source
        /// </summary>
        /// <param name="resource"></param>
        /// <returns></returns>
        public static ImageSource GetImage(ZoominResourceRef resource)
        {
            // Undefined and Resource both fall back to the About image. Stack and Directory cycle
            // through their arrays; for example, Index 7 on the six company images gives 7 % 6 =
            // 1, which is Company_02.png.
            switch (resource.Group)
            {
                case ZoominResourceGroup.Undefined:
                    return StackAboutImg;
                case ZoominResourceGroup.Resource:
                    return StackAboutImg;
                case ZoominResourceGroup.Stack:
                    return StackCompanyImages[resource.Index % StackCompanyImages.Length];
                case ZoominResourceGroup.Directory:
                    // The people array has a single entry, so every Index maps to People_01.png.
                    return StackPeopleImages[resource.Index % StackPeopleImages.Length];
            }

            // This is reached only for a Group value that none of the cases above cover.
            return StackPeopleImg1;
        }

	    /// <summary>
		/// Gets or creates an image source
		/// </summary>
		/// <param name="field"></param>
		/// <param name="path"></param>
		/// <returns></returns>
		public static ImageSource GetImageSource(ref ImageSource field, string path)
		{
			// A load happens only while the field is unset, so a resource that loads successfully
			// is read only once.
			if (field == null)
			{
				// If building the URI or the bitmap throws, the exception is swallowed and the
				// field stays null, so this call returns null and the next call tries again.
				try
				{
					// A path such as /Resources/Assets/Dashboard/close.png becomes a pack URI
					// naming that resource inside the BelvoNor assembly. The path must begin with
					// a slash so that it follows "component" correctly.
					path = $"pack://application:,,,/BelvoNor;component{path}";
					field = new BitmapImage(new Uri(path, UriKind.Absolute));
				}
				catch (Exception e)
				{
					// Evitement warning des emptyblocks
					ObjectHelper.NOOP(e);
				}
			}

			return field;
		}

        /// <summary>
        /// Gets or create a color
        /// </summary>
        /// <param name="bgColorRef"></param>
        /// <returns></returns>
        public static Brush GetColor(ZoominResourceRef bgColorRef)
        {
            // Only Directory references get a palette color; for example, Index 5 gives 5 % 4 = 1,
            // the brush built from RGB 201, 168, 226. Every other group is drawn on white.
            switch (bgColorRef.Group)
            {
                case ZoominResourceGroup.Undefined:
                case ZoominResourceGroup.Stack:
                case ZoominResourceGroup.Resource:
                    return Brushes.White;
                case ZoominResourceGroup.Directory:
                    return StackColors[bgColorRef.Index % StackColors.Length];
            }

            // This is the fallback for Group values not listed above, matching the white used for
            // the non-Directory cases.
            return Brushes.White;
        }
    }
}
