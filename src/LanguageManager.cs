/*
 * Switches the UI language at run time by loading a language resource dictionary from a relative
 * lang path into slot zero of the application's merged dictionaries. It records the chosen
 * language in CurLanguage, and any load failure falls back to English.
 */
using System;
using System.Windows;
using System.Windows.Controls;

public class LanguageManager
{
    private static LanguageManager m_instance;

    public LanguageEnum CurLanguage;

    public static LanguageManager Instance
    {
        get
        {
            // The instance is created on first access without locking, so that first access should
            // come from a single thread, such as the UI thread.
            if (m_instance == null)
            {
                m_instance = new LanguageManager();
            }

            return m_instance;
        }
    }

    private LanguageManager()
    {

    }

    public void LanguageChange(string FileLangName, object controlObj)
    {
        string fileLanguageName = FileLangName;

        ResourceDictionary dictionary = null;

        try
        {
            // The code names both the file and the language; for example, "de" loads lang\de.xaml
            // and sets DE. The as cast yields null when the resource is not a ResourceDictionary.
            dictionary = Application.LoadComponent(
                   new Uri("lang\\" + fileLanguageName + ".xaml", UriKind.Relative)) as ResourceDictionary;

            switch (fileLanguageName)
            {
                case "zh":
                    CurLanguage = LanguageEnum.Chinese;
                    break;
                case "en":
                    CurLanguage = LanguageEnum.English;
                    break;
                case "zh_Hant":
                    CurLanguage = LanguageEnum.zh_Hant;
                    break;
                case "de":
                    CurLanguage = LanguageEnum.DE;
                    break;
                case "es":
                    CurLanguage = LanguageEnum.ES;
                    break;
                case "ja":
                    CurLanguage = LanguageEnum.Japanese;
                    break;
                case "ko":
                    CurLanguage = LanguageEnum.KR;
                    break;
                case "fr":
                    CurLanguage = LanguageEnum.FR;
                    break;
                case "it":
                    CurLanguage = LanguageEnum.IT;
                    break;
                case "nl":
                    CurLanguage = LanguageEnum.NL;
                    break;
                case "pt":
                    CurLanguage = LanguageEnum.PT;
                    break;
                case "ru":
                    CurLanguage = LanguageEnum.RU;
                    break;
                case "ar":
                    CurLanguage = LanguageEnum.AR;
                    break;
                case "id":
                    CurLanguage = LanguageEnum.ID;
                    break;
                // An unlisted code still loads its own file if that file exists, but the language
                // is recorded as English.
                default:
                    CurLanguage = LanguageEnum.English;
                    break;
            }


        }
        catch (Exception ex)
        {
            // Load errors are shown to the user and not rethrown, so dictionary stays null and the
            // English fallback below runs.
            MessageBox.Show(ex.Message);
        }

        if (dictionary != null)
        {
            // Replacing index 0 keeps exactly one language dictionary active, and it needs a
            // merged dictionary to already exist there.
            System.Windows.Application.Current.Resources.MergedDictionaries[0] = dictionary;
        }
        else
        {
            dictionary = System.Windows.Application.LoadComponent(
                  new System.Uri("lang\\en.xaml", System.UriKind.Relative)) as ResourceDictionary;
            CurLanguage = LanguageEnum.English;

            System.Windows.Application.Current.Resources.MergedDictionaries[0] = dictionary;
        }
    }
}
