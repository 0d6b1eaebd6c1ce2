/*
 * Builds the clickable tiles for recently used files. Each tile is a two-row grid: a 150 by 100
 * button showing the file's image in row 0, and its bold name in row 1. A tooltip shows a larger
 * image and, where one exists, the text of a matching .txt file. The two public builders match
 * except in how the button acts: one attaches a Click handler, the other binds a command.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using IXRARIX.UI.Controls;

namespace IXRARIX.UI.Utilities;

public class StartupUtilities
{
    /// <summary>
    /// The caller's handler is attached to the button's Click event; the handler can read the file
    /// from the sender's Item.
    /// </summary>
    public static Grid CreateGrid(RecentFileItem file, RoutedEventHandler click)
    {
        Grid grid = new();
        var row1 = new RowDefinition()
        {
            Height = GridLength.Auto
        };
        var row2 = new RowDefinition()
        {
            Height = GridLength.Auto
        };
        grid.RowDefinitions.Add(row1);
        grid.RowDefinitions.Add(row2);
        grid.Margin = new Thickness(0, 0, 0, 10);
        grid.Children.Add(CreateButton(file, click));
        grid.Children.Add(CreateLabel(file));
        grid.ToolTip = MakeToolTip(file);
        // The tooltip stays open for 60,000 ms, which is 60 seconds, long enough to read the notes
        // text.
        ToolTipService.SetShowDuration(grid, 60_000);

        return grid;
    }

    /// <summary>
    /// Same layout as the Click version. The button runs the command instead, and its border uses a
    /// different resource brush.
    /// </summary>
    public static Grid CreateGrid(RecentFileItem file, ICommand command)
    {
        Grid grid = new();
        var row1 = new RowDefinition()
        {
            Height = GridLength.Auto
        };
        var row2 = new RowDefinition()
        {
            Height = GridLength.Auto
        };
        grid.RowDefinitions.Add(row1);
        grid.RowDefinitions.Add(row2);
        grid.Margin = new Thickness(0, 0, 0, 10);
        grid.Children.Add(CreateButton(file, command));
        grid.Children.Add(CreateLabel(file));
        grid.ToolTip = MakeToolTip(file);
        ToolTipService.SetShowDuration(grid, 60_000);

        return grid;
    }

    private static ExampleButton CreateButton(RecentFileItem file, RoutedEventHandler click)
    {
        ExampleButton button = new(file)
        {
            VerticalAlignment = VerticalAlignment.Bottom,
            Background = Brushes.White,
            Width = 150,
            Height = 100,
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalContentAlignment = VerticalAlignment.Center,
            HorizontalContentAlignment = HorizontalAlignment.Center,
            BorderThickness = new Thickness(2),
            Margin = new Thickness(0, 0, 20, 5)
        };
        // A resource reference looks the brush up by key, so the border follows any later change
        // to that resource.
        button.SetResourceReference(Control.BorderBrushProperty, "ixrarixPrimaryDark");
        Image image = new() { Source = file.FileImageSource, Height = 75 };
        button.Content = image;
        button.Click += click;
        Grid.SetRow(button, 0);

        return button;
    }

    /// <summary>
    /// The command is set in the initializer, and no Click handler is attached.
    /// </summary>
    private static ExampleButton CreateButton(RecentFileItem file, ICommand command)
    {
        ExampleButton button = new(file)
        {
            VerticalAlignment = VerticalAlignment.Bottom,
            Background = Brushes.White,
            Width = 150,
            Height = 100,
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalContentAlignment = VerticalAlignment.Center,
            HorizontalContentAlignment = HorizontalAlignment.Center,
            BorderThickness = new Thickness(2),
            Margin = new Thickness(0, 0, 20, 5),
            Command = command
        };
        button.SetResourceReference(Control.BorderBrushProperty, "ixrarixTransparent");
        Image image = new() { Source = file.FileImageSource, Height = 75 };
        button.Content = image;
        Grid.SetRow(button, 0);

        return button;
    }

    private static TextBlock CreateLabel(RecentFileItem file)
    {
        TextBlock item = new()
        {
            Text = file.FileNameWithoutExtension,
            FontWeight = FontWeights.Bold,
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Top,
            Padding = new Thickness(0, 0, 10, 0)
        };
        // Row 1 places the name under the button.
        Grid.SetRow(item, 1);

        return item;
    }

    /// <summary>
    /// The image is 600 wide, and the text is wrapped at the same width so the tooltip stays one
    /// column.
    /// </summary>
    private static StackPanel MakeToolTip(RecentFileItem file)
    {
        StackPanel toolTip = new() { Orientation = Orientation.Vertical, HorizontalAlignment = HorizontalAlignment.Left };
        toolTip.Children.Add(new Image() { Source = file.FileImageSource, Width = 600 });

        try
        {
            // The notes path is the directory, a backslash, the base name and ".txt": "C:\Models"
            // and "Part" give "C:\Models\Part.txt".
            var textBlock = new TextBlock() { Text = File.ReadAllText(file.FileDirectory + "\\" + file.FileNameWithoutExtension + ".txt"), Width = 600, TextWrapping = TextWrapping.Wrap };
            toolTip.Children.Add(textBlock);
        }
        catch { }

        return toolTip;
    }

    /// <summary>
    /// A plain Button that also carries the file it was built for. Click handlers can recover the
    /// file from the sender through Item.
    /// </summary>
    public class ExampleButton : Button
    {
        private readonly RecentFileItem file;

        public RecentFileItem Item => file;

        public ExampleButton(RecentFileItem item)
        {
            file = item;
        }
    }
}
