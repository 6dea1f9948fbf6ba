/*
 * Localizes a string or key through LocalizationManager, then fills the {0}–{3} placeholders with
 * up to four parameters that are localized first. Any input whose lookup throws is kept as given
 * and appended to a static list. GetMissingTranslations joins that list with commas. The list
 * keeps duplicates and this class never clears it.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using UnityEngine;

public class Translate
{
    static List<string> stringsNotTranslated = new List<string>();
    /// <summary>
    /// string to translate or string key to use for the current language
    /// </summary>
    /// <param name="stringOrStringKey"></param>
    /// <param name="dynamicParamString"></param>
    /// <param name="dynamicParamString2"></param>
    /// <param name="dynamicParamString3"></param>
    /// <param name="dynamicParamString4"></param>
    /// <returns></returns>
    static internal string Get(string stringOrStringKey
        , string dynamicParamString = null
        , string dynamicParamString2 = null
        , string dynamicParamString3 = null
        , string dynamicParamString4 = null)
    {
        //Handle empty string
        #region execptions
        if (stringOrStringKey== ""|| stringOrStringKey == null)
        {
            // Null and empty inputs come back as they are. This also makes the recursive Get calls
            // below return null for absent parameters.
            return stringOrStringKey;
        }
        #endregion
            



        //get localized string
        string localizedString = stringOrStringKey;
        // A failed lookup leaves the original text in place and records it, and the text still
        // goes through formatting. A missing parameter is replaced by its own placeholder, so
        // "Hello {0}" with no arguments stays "Hello {0}".
        try 
        { 
            //Get the localized string
            localizedString = LocalizationManager.instance.GetLocalizedValue(localizedString);
        }
        catch
        { 
            //Do stuff with error -> stringOrStringKey is not a string key so it returns without localizing anything
            stringsNotTranslated.Add(stringOrStringKey);        
        };    
        //Replace the dynamic parameters of the localized string      
        try
        {
            localizedString = string.Format(localizedString, Get(dynamicParamString) ?? "{0}"
                , Get(dynamicParamString2) ?? "{1}"
                , Get(dynamicParamString3) ?? "{2}"
                , Get(dynamicParamString4)?? "{3}");
        }
        catch (System.FormatException)
        {
            // Text that is not a valid format string is returned without parameter replacement
        }
        return localizedString;
    }
    /// <summary>
    /// Get missing translations as text, will return an empty string if no string is missing
    /// </summary>
    /// <returns></returns>
    public static string GetMissingTranslations()
    {
        return string.Join(", ", stringsNotTranslated);
    }
}
