/*
 * Serializable holder of four TextMeshPro font assets, a default one and three language-specific
 * ones.
 */
using System;

[Serializable]
public class LanguageFont
{
    public TMPro.TMP_FontAsset fontDefault;
    public TMPro.TMP_FontAsset fontChinese;
    public TMPro.TMP_FontAsset fontRussian;
    public TMPro.TMP_FontAsset fontJapanese;
}
