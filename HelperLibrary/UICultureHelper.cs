/*
 * Sorts the current thread's UI culture into a small set of language categories by searching the
 * culture's English display name. A name containing "Simplified" or "Traditional" maps to the
 * matching Chinese value, and every other name maps to English. Other is only the starting default
 * and is never returned.
 */
using Microsoft.Phone.Info;

using System;
using System.Threading;

namespace HelperLibrary
{
       public enum UICultureType
       {
           Other,
           English,
           SimplifiedChinese,
           TraditionalChinese
       };

       public class UICultureHelper
       {

           public static UICultureType GetUICulture()
           {
               UICultureType uiCultureType = UICultureType.Other;

               // The name is searched case-insensitively, and Simplified is tested before
               // Traditional, so a name containing both words yields SimplifiedChinese.
               string uiCultureName = Thread.CurrentThread.CurrentUICulture.EnglishName;
               // Check for simplified chinese....
               if((uiCultureName.IndexOf("Simplified", StringComparison.OrdinalIgnoreCase) >= 0))
               {
                   uiCultureType = UICultureType.SimplifiedChinese;
               }
               else if ((uiCultureName.IndexOf("Traditional", StringComparison.OrdinalIgnoreCase) >= 0))
               {
                   uiCultureType = UICultureType.TraditionalChinese;
               }
               else
               {
                   uiCultureType = UICultureType.English;
               }

               return uiCultureType;
           }
       }
   
}
