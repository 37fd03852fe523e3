/*
 * Fills a combo box with AI models, returns the chosen model's name and shows a rough cost
 * estimate. The estimate is for the chosen model, or for the default model when the recommendation
 * checkbox is set. SetModelSelection must run first, because it stores the default name and builds
 * the model-to-index map that GetModelSelection and the cost display both read.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using ChatCmd;

using Fenvalio.Helper;

using Syncfusion.Windows.Tools.Controls;

namespace Fenvalio.SettingWindows;

/// <summary>
/// Interaction logic for AIProvider.xaml
/// </summary>
public partial class AIProvider : UserControl
{
    public AIProvider()
    {
        InitializeComponent();
    }

    private Dictionary<ModelInformation, int> ModelToIndex { get; set; } = [];
    private string DefaultModel { get; set; }

    public void SetModelSelection(ModelInformation[] models, string selectedModel, string defaultModel)
    {
        DefaultModel = defaultModel;

        // Add all entries to combo box
        ModelSelection.Items.Clear();
        ModelToIndex.Clear();

        foreach (var model in models)
        {
            // Items.Add returns the position of the new entry, so the map can later turn a
            // selected combo index back into its model.
            ModelToIndex[model] = ModelSelection.Items.Add(model.DisplayName);
        }

        // Pretection against false usage
        var knownModel = models.SingleOrDefault(x => x.Name == selectedModel);

        // SingleOrDefault above throws if two models share a name, so names must be unique; an
        // unknown or null selectedModel falls back to the first entry.
        if (knownModel is not null && ModelToIndex.ContainsKey(knownModel))
        {
            // Select entry
            ModelSelection.SelectedIndex = ModelToIndex[knownModel];
        }
        else
        {
            ModelSelection.SelectedIndex = 0;
        }

        SetSampleCosts();
    }

    public string GetModelSelection()
    {
        // With no matching index, for example SelectedIndex -1 when nothing is selected,
        // FirstOrDefault yields a pair with a null key, so DefaultModel is returned.
        var selectedModel = ModelToIndex.FirstOrDefault(x => x.Value == ModelSelection.SelectedIndex);

        return selectedModel.Key?.Name ?? DefaultModel;
    }

    #region "Costs"
    private void SetSampleCosts()
    {
        // Selected model must be calculated
        ModelInformation? modelInformation = null;
        // With the recommendation on, the estimate uses the default model instead of the combo
        // selection; if no model is found, the previous estimate text stays as it was.
        if (UseRecommendation.IsChecked ?? false)
        {
            modelInformation = ModelToIndex.Keys.SingleOrDefault(x => x.Name == DefaultModel);
        }
        else
        {
            if (ModelToIndex.ContainsValue(ModelSelection.SelectedIndex))
            {
                modelInformation = ModelToIndex.SingleOrDefault(x => x.Value == ModelSelection.SelectedIndex).Key;
            }
        }

        if (modelInformation is not null)
        {
            EstimatedCosts.Inlines.Clear();
            EstimatedCosts.Inlines.Add(new Run(Fenvalio.Properties.Settings.Settings_RoughCost + "  "));
            EstimatedCosts.Inlines.AddRange(EstimateCosts.CreateCostInlines(modelInformation, 7000));
        }
    }

    private void UseRecommendation_Checked(object sender, RoutedEventArgs e)
    {
        if (UseRecommendation.IsChecked ?? false)
        {
            ModelSelectionGrid.Visibility = Visibility.Collapsed;
        }
        else
        {
            ModelSelectionGrid.Visibility = Visibility.Visible;
        }

        SetSampleCosts();
    }

    private void ModelSelection_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        SetSampleCosts();
    }
    #endregion
}
