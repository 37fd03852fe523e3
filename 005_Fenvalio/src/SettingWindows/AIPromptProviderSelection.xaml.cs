/*
 * Lists the Ollama models reported for the configured AI settings in a combo box, preselects the
 * stored model name and exposes the chosen name. The list is fetched on a background task and
 * written to the control through the dispatcher. Until that finishes, OllamaModelSelection is
 * empty and SelectedModel returns an empty string.
 */
using System.Windows;
using System.Windows.Controls;

using ChatCmd;

using IndexCommons.Models;

namespace Fenvalio.SettingWindows;

/// <summary>
/// Interaction logic for AICustomProvider.xaml
/// </summary>
public partial class AICustomProvider : UserControl
{
    public AICustomProvider()
    {
        InitializeComponent();

        Task.Run(() =>
        {
            Settings set = Settings.Load();

            try
            {
                var model = set.AISettings.OllamaModel.CreateModel(set.AISettings);
                var available = model.GetAvailableOllamaModels();

                Dispatcher.Invoke(() =>
                {
                    // Each entry is (position, name, label), sorted by name, and the label adds
                    // the size in GB; for example, 4294967296 bytes gives 4.0 GB. Items are added
                    // in the same order, so the position matches the combo index.
                    OllamaModelSelection = [.. available.models.OrderBy(x => x.name).Select((x, i) => (i, x.name, x.name + "     (" + (x.size / (double)(1024 * 1024 * 1024)).ToString("F1") + " GB)"))];

                    foreach (var ollamaModel in OllamaModelSelection)
                    {
                        ModelSelection.Items.Add(ollamaModel.Item3);
                    }

                    var selected = OllamaModelSelection.Where(x => x.Item2 == set.AISettings.OllamaSettings.ModelName).FirstOrDefault();

                    // No stored name matched, so FirstOrDefault returned the default tuple, and
                    // the first model is preselected.
                    if (selected is (0, null, null))
                    {
                        ModelSelection.SelectedIndex = 0;
                    }
                    else
                    {
                        ModelSelection.SelectedIndex = selected.Item1;
                    }
                });
            }
            catch (Exception)
            {
                // If loading or querying the models fails, the stored model name is offered as the
                // only choice.
                Dispatcher.Invoke(() =>
                {
                    OllamaModelSelection = [(0, set.AISettings.OllamaSettings.ModelName, set.AISettings.OllamaSettings.ModelName)];
                    ModelSelection.Items.Add(set.AISettings.OllamaSettings.ModelName);
                    ModelSelection.SelectedIndex = 0;
                });
            }
        });
    }

    private (int, string, string)[] OllamaModelSelection { get; set; } = [];

    public string SelectedModel
    {
        get
        {
            int index = ModelSelection.SelectedIndex;
            (int num, string? name, string? size) = OllamaModelSelection.Where(x => x.Item1 == index).FirstOrDefault();

            if (num == 0 && name is null && size is null)
            {
                return "";
            }
            else
            {
                return name;
            }

        }
    }
}
