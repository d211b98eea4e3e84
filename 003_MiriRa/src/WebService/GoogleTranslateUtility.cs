using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Google.Apis.Services;
using Google.Apis.Translate.v2;
using Google.Cloud.Translation.V2;
using Renravel.Common;
using MiriRa.Configuration;
using MiriRa.Localization;

namespace MiriRa.WebService
   {
   public static class GoogleTranslateUtility
      {
      [MethodImpl(MethodImplOptions.NoInlining)]
      public static List<LocaleEntry> TranslateEntries(List<LocaleEntry> entries, string sourceLanguageIsoCode, string targetLanguageIsoCode)
         {
         try
            {          
            //create list of size 128 because google only translates 128 lines in one go
            if (sourceLanguageIsoCode.Contains("-"))
               {
               // Only the language part of a regional code is sent, so "en-US" becomes "en".
               sourceLanguageIsoCode = sourceLanguageIsoCode.Substring(0, sourceLanguageIsoCode.IndexOf("-"));
               }

            var translatedList = new List<LocaleEntry>();
            var client = new TranslationClientImpl(new TranslateService(new BaseClientService.Initializer()
                                                                        {
                                                                        ApiKey = Settings.Current.GoogleTranslateApiKey
                                                                        }));
            // Entries are sent in batches of 128; 300 entries give batches of 128, 128 and 44.
            for (var j = 0; j < entries.Count(); j += 128)
               {
               //get list of the current 128 or less entries
               var list = entries.Skip(j).Take(128).ToList();
                             
               //translate to language with iso code iso
               var translatedTexts = client.TranslateText(list.Select(item => item.Value), targetLanguageIsoCode, sourceLanguageIsoCode);
               
               //create new entry in list based on original list
               var itemList = new List<LocaleEntry>();
               // Results are matched to entries by position, which relies on the service returning
               // one result per input in input order.
               for (var innerIndex = 0; innerIndex < list.Count(); innerIndex++)
                  {
                  // The new entry keeps the key and owner library but is tagged with the
                  // target language code.
                  itemList.Add(new LocaleEntry(list[innerIndex].TranslationKey, targetLanguageIsoCode, translatedTexts[innerIndex].TranslatedText, list[innerIndex].OwnerLibrary, true));
                  }

               translatedList.AddRange(itemList);
               }
            
            return translatedList;
            }
         catch (System.Exception exception)
            {
            // Any failure, including one in a later batch, discards the batches already translated
            // and is rethrown after logging.
            ExceptionLogger.LogException(exception, "Translation service failed");
            throw;
            }
         }
      }
   }
