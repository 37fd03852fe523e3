/*
 * Prepares and confirms a summary run: the constructor picks a model for the text's token count,
 * creates the provider, sizes the window from the saved font size, fills the target-language list
 * and shows a first cost estimate. Toggling the batch or image option re-runs ShowEstimatedCosts
 * with both current checkbox states. Confirming saves the chosen language code into settings and
 * exposes DoBatch, DoImages and TargetLanguageName to the caller; cancelling leaves them at their
 * defaults.
 */
using IndexCommons.Models;
using ChatCmd;
using Fenvalio.Helper;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using static ChatCmd.Models;

namespace Fenvalio.HelpWindows;

public partial class StartSummary : Window
{
    public StartSummary(string text, byte[][] images)
    {
        InitializeComponent();
        var set = IndexCommons.Models.Settings.Load();
        Text = text;
        Images = images;

        string useModel = "";
        (ModelInfo, useModel) = set.AISettings.GetModelInformation(PromptInfo.CountTokens(text));
        Provider = ModelInfo.CreateModel(set.AISettings);
        UsedModel.Text = (string.Join(" ", new string[] { useModel, ModelInfo.DisplayName}));

        GeminiWarning.Visibility = set.AISettings.AIProvider switch
        {
            AIProviderTypes.Google => Visibility.Visible,
            _ => Visibility.Collapsed
        };

        EstimatedCostsPanel.Visibility = Visibility.Visible;
        // None stays for any provider not listed below, and since (flags & None) is always zero,
        // every language then gets the " *" mark.
        ModelBusinessSupport businessType = ModelBusinessSupport.None;

        switch (set.AISettings.AIProvider)
        {
            case AIProviderTypes.OpenAI:
                businessType = ModelBusinessSupport.OpenAI;
                break;
            case AIProviderTypes.Anthropic:
                businessType = ModelBusinessSupport.Anthropic;
                break;
            case AIProviderTypes.MistralAI:
                businessType = ModelBusinessSupport.OpenAI;
                EstimatedCostsPanel.Visibility = Visibility.Collapsed;
                break;
        }

        var set2 = IndexCommons.Models.Settings.Load();

        // Scales the window by the ratio of the saved font size to the window's current one; e.g.
        // 15 over 12 gives 1.25, so 750 by 1000 with a 12.5 margin, while a factor below 1 is
        // clamped up to 600 by 800.
        var factor = set2.FontSize / this.FontSize;
        this.FontSize = set2.FontSize;

        this.Height = 600 * factor;
        this.Width = 800 * factor;
        if (this.Height < 600) this.Height = 600;
        if (this.Width < 800) this.Width = 800;
        this.MainGrid.Margin = new Thickness(10 * factor);
        this.WindowStartupLocation = WindowStartupLocation.CenterOwner;

        TargetLanguage.Items.Clear();
        // This entry sits at index 0 and is not a key of AvailableLanguages, so selecting it later
        // yields a null language.
        TargetLanguage.Items.Add(Properties.Resources.Resources_AISameLanguage);

        // Keys are culture display names, suffixed with " *" when the language's provider flags
        // lack the current business type; values are two-letter codes. Two languages with the same
        // label would make ToDictionary throw.
        AvailableLanguages = LanguageSupportAnthropic.Select(x => 
            new {Culture = CultureInfo.GetCultureInfo(x.Language), Flags = x.Providers })
            .ToDictionary(x => x.Culture.DisplayName + ((x.Flags & businessType) > 0 ? "" : " *"), x => x.Culture.TwoLetterISOLanguageName);
        var sortedKeys = AvailableLanguages.Keys.OrderBy(x => x);
        foreach (var key in sortedKeys)
        {
            TargetLanguage.Items.Add(key);
        }

        if (set.AISettings.SummaryLanguage != null)
        {
            // Preselects the label of the saved code; an unknown code falls back to the first
            // entry.
            var name = AvailableLanguages.Where(x => x.Value == set.AISettings.SummaryLanguage).Select(x => x.Key).SingleOrDefault();
            if (name != null)
            {
                TargetLanguage.SelectedItem = name;
            }
            else
            {
                TargetLanguage.SelectedIndex = 0;
            }
        }
        else
        {
            TargetLanguage.SelectedIndex = 0;
        }

        ShowEstimatedCosts(text, images, UseBatch.IsChecked.GetValueOrDefault(), UseImages.IsChecked.GetValueOrDefault());
    }

    private void ShowEstimatedCosts(string text, byte[][] images, bool usebatch, bool useimages)
    {
        if (Provider != null)
        {
            double apieuros;
            // Image analysis is used only when images exist and the option is ticked; in either
            // call the first result is the cost.
            if (images != null && useimages)
            {
                (apieuros, _) = Summarize.ProcessImageDocumentAnalysis(Provider, images, true, null, usebatch ? "abc" : null);
            }
            else
            {
                (apieuros, _) = Summarize.ProcessDocumentAnalysis(Provider, text, true, null, usebatch ? "abc" : null);
            }

            if (usebatch)
            {
                // Example: an estimate of 0.02 with a batch factor of 0.5 shows 0.01.
                apieuros = apieuros * Provider.Model.FactorForBatch;
            }

            EstimatedCosts.Inlines.Clear();
            EstimatedCosts.Inlines.AddRange(Helper.EstimateCosts.CreateCostInlines(apieuros));

            // These grids are only ever collapsed here, never shown again.
            if (ModelInfo.FactorForBatch <= 0)
            {
                BatchGrid.Visibility = Visibility.Collapsed;
            }
            if (images == null || ModelInfo.MaxLargeSide <= 0)
            {
                UseImagesGrid.Visibility = Visibility.Collapsed;
            }
        }
    }

    private Dictionary<string, string> AvailableLanguages
    {
        get; set;
    }
    public ChatCmd.IPrompt Provider
    {
        get; set;
    }
    public ModelInformation ModelInfo
    { 
        get; private set;
    }

    public string Text
    {
        get; private set;
    }

    public byte[][] Images
    {
        get; private set;
    }

    public bool DoBatch
    {
        get; private set;
    }
    public bool DoImages
    {
        get; private set;
    }
    public string TargetLanguageName
    {
        get; private set;
    }
    private void Summary_Click(object sender, RoutedEventArgs e)
    {
        var set = IndexCommons.Models.Settings.Load();
        // The first entry's label matches no key, which stores null and makes TargetLanguageName
        // null below.
        set.AISettings.SummaryLanguage = AvailableLanguages
            .Where(x => x.Key == (string)TargetLanguage.SelectedItem)
            .Select(x => x.Value)
            .FirstOrDefault();
        set.Save();

        DoImages = UseImages.IsChecked.GetValueOrDefault();
        DoBatch = UseBatch.IsChecked.GetValueOrDefault();
        this.DialogResult = true;
        if (set.AISettings.SummaryLanguage == null)
        {
            TargetLanguageName = null;
        }
        else
        {
            // EnglishName turns the stored code into a name such as "German" for "de".
            var ci = new CultureInfo(set.AISettings.SummaryLanguage);
            TargetLanguageName = ci.EnglishName;
        }
        this.Close();
    }

    private void UseImages_Checked(object sender, RoutedEventArgs e)
    {
        ShowEstimatedCosts(Text, Images, UseBatch.IsChecked.GetValueOrDefault(), UseImages.IsChecked.GetValueOrDefault());
    }

    private void UseBatch_Checked(object sender, RoutedEventArgs e)
    {
        ShowEstimatedCosts(Text, Images, UseBatch.IsChecked.GetValueOrDefault(), UseImages.IsChecked.GetValueOrDefault());
    }

    private void Summary_Cancel(object sender, RoutedEventArgs e)
    {
        this.DialogResult = false;
        this.Close();
    }
}
