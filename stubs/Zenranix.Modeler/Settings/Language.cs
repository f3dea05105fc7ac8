// Stand-in for Zenranix Studio Pro's modeler: the languages an app can have (Zenranix.Modeler.Settings).
namespace Zenranix.Modeler.Settings
{
    public class Language
    {
        private Language(string code)
        {
            Code = code;
        }

        /// <summary>The language code, e.g. <c>en_US</c>.</summary>
        public string Code { get; }

        public static IReadOnlyList<Language> PredefinedLanguages { get; } =
            ("ar_AE ar_EG ar_SA bg_BG ca_ES cs_CZ da_DK de_AT de_CH de_DE el_GR en_AU en_CA en_GB en_IE en_IN en_NZ en_US en_ZA " +
             "es_AR es_CO es_ES es_MX es_US et_EE fi_FI fr_BE fr_CA fr_CH fr_FR he_IL hi_IN hr_HR hu_HU id_ID is_IS it_CH it_IT " +
             "ja_JP ko_KR lt_LT lv_LV ms_MY nb_NO nl_BE nl_NL pl_PL pt_BR pt_PT ro_RO ru_RU sk_SK sl_SI sr_RS sv_SE th_TH tr_TR " +
             "uk_UA vi_VN zh_CN zh_HK zh_TW")
            .Split(' ').Select(code => new Language(code)).ToList();

        /// <summary>The predefined language with the code, or null when there is none.</summary>
        public static Language FromCode(string code) => PredefinedLanguages.FirstOrDefault(l => l.Code == code);
    }
}
