/*
 * Holds the list of free apps shown to the user. The constructor seeds it with eight built-in
 * entries, so the list has content before any download replaces it. Five entries are marked hot
 * and three are not, and each carries a store icon address and a GUID-shaped app identifier.
 * FreeAppSettingReader clears this same list and refills it from the downloaded XML.
 */
using System.Collections.Generic;

namespace Custom.FreeApps
{
    public class FreeAppViewModel
    {
        /// <summary>
        /// The public setter lets callers swap the whole list. The reader instead clears and adds
        /// to the existing instance, so code holding a reference to it sees the new entries.
        /// </summary>
        public List<FreeAppModel> FreeApp { get; set; }

 
        public FreeAppViewModel()
        {
            // The list must exist before the entries below are added. AppImage is left null on
            // every entry, so icons can only come from AppImageUri.
            FreeApp = new List<FreeAppModel>();

            // The entries are added in a fixed order, and List keeps that order, so the five hot
            // apps come before the three that are not.
            FreeApp.Add(
                new FreeAppModel { AppName = "Lumia Clock",
               AppImageUri = "http://cdn.marketplaceimages.windowsphone.com/v8/images/fab22c4a-e0c1-4fca-84b2-6e07e60e467a?imageType=ws_icon_large",
               AppID = "fad8d7aa-8cd4-422b-b4a9-5f368920a634",
               AppDescription = "This app provides the Lumia style of clock.",
               IsHot = true,
             }
            );

            FreeApp.Add(
                new FreeAppModel
                {
                    AppName = "Pocket Revolvers 2",
                    AppImageUri = "http://cdn.marketplaceimages.windowsphone.com/v8/images/7a4c7906-bf07-495e-9339-f369dfd70c62?imageType=ws_icon_large",
                    AppID = "227c77a9-2785-4a26-834b-e221473cf090",
                    AppDescription = "☆#1 REVOLVER APP IN THE MARKETPLACE!☆ Pocket Revolvers Series Over 300,000 downloads!",
                    IsHot = true,
                }
           );
          
            FreeApp.Add(
                new FreeAppModel
                {
                    AppName = "LUMIA Wallpaper",
                    AppImageUri = "http://cdn.marketplaceimages.windowsphone.com/v8/images/4eed2abb-7e30-4630-9025-cc531be98ab1?imageType=ws_icon_large",
                    AppID = "a9316505-52ea-4edc-9b18-1040489489e7",
                    AppDescription = "Use your finger to create LUMIA style wallpaper.",
                    IsHot = true,
                }
           );
            FreeApp.Add(
                new FreeAppModel
                {
                    AppName = "Virtual Barber Shop",
                    AppImageUri = "http://cdn.marketplaceimages.windowsphone.com/v8/images/aeb0eaca-841e-49a0-a514-ad71c5a9af6e?imageType=ws_icon_large",
                    AppID = "ced6fb26-613e-4ff9-8f1f-89331c5b53b8",
                    AppDescription = "Enjoy this impressive audio work ( illusion ). Not a screamer not a prank!",
                    IsHot = true,
                }
           );
            // Descriptions are stored exactly as written, some cut off with an ellipsis, and no
            // length limit is applied.
            FreeApp.Add(
               new FreeAppModel
               {
                   AppName = "Discount Calculator",
                   AppImageUri = "http://cdn.marketplaceimages.windowsphone.com/v8/images/36359fb9-24ad-4a0e-af54-b4c7281ad25d?imageType=ws_icon_large",
                   AppID = "2a567817-331d-4f8d-8509-84fb214c1ae4",
                   AppDescription = "With all the sales in today’s stores, especially during the holiday...",
                   IsHot = true,
               }
          );

            // The remaining three entries, starting here, all have IsHot set to false.
            FreeApp.Add(
               new FreeAppModel
               {
                   AppName = "Pocket Revolvers",
                   AppImageUri = "http://cdn.marketplaceimages.windowsphone.com/v8/images/4b95e530-5f80-4c99-97c4-4c9e2ebe51aa?imageType=ws_icon_large",
                   AppID = "8aae05ba-b03f-e011-854c-00237de2db9e",
                   AppDescription = "BEST GRAPHICS AND ONLY APP WITH FULLY FUNCTIONAL REVOLVERS!!!",
                   IsHot = false,
               }
          );

            FreeApp.Add(
               new FreeAppModel
               {
                   AppName = "Tactics Board",
                   AppImageUri = "http://cdn.marketplaceimages.windowsphone.com/v8/images/e0b0f0f7-857b-4725-a418-c0c6c6c69a3c?imageType=ws_icon_large",
                   AppID = "a06a82a5-d5c3-4df7-9e2e-a7226fb68fd5",
                   AppDescription = "Large, crisp display on Windows Phone provides you a fully Tactics...",
                   IsHot = false,
               }
          );

            // The last built-in entry; its description keeps a trailing space, exactly as written.
            FreeApp.Add(
              new FreeAppModel
              {
                  AppName = "Speech Bell",
                  AppImageUri = "http://cdn.marketplaceimages.windowsphone.com/v8/images/6dae0d8a-9542-42e3-9820-bbaf1495bcca?imageType=ws_icon_large",
                  AppID = "38a6ab44-ee8e-42db-bbce-cbe8cdd39223",
                  AppDescription = "The Original Windows Phone Bell ",
                  IsHot = false,
              }
         );
        }
    }
}
