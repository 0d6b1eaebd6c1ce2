/*
 * Adds a compact display mode to the inherited progress view model. In 2D or design views it
 * exposes only a title; in other views it exposes the progress and label. Each change notification
 * from the base also re-announces the computed properties.
 */
using System;
using IXRARIX.Core.Utility;
using IXRARIX.UI.Graphics;

namespace IXRARIX.UI.Utilities;

public class LightProgressVM : ProgressVM
{
    private readonly Func<IEventTaskProgress, string> mTitleFunc;

    public LightProgressVM(Func<IEventTaskProgress, string> titleFunc)
    {
        mTitleFunc = titleFunc;
    }

    public bool TitleOnly => TasksAreRunning && Light;

    public bool ProgressAndLabel => TasksAreRunning && !Light;

    /// <summary>
    /// True only when the active view is 2D or design, so other view modes show the full progress
    /// display.
    /// </summary>
    protected virtual bool Light => BaseGraphics.ActiveViewType == GraphicMode.TwoDee || BaseGraphics.ActiveViewType == GraphicMode.Design;

    public string Title => mTitleFunc.Invoke(mCurrentTask);

    /// <summary>
    /// Title, TitleOnly and ProgressAndLabel are computed and hold no stored value, so bindings
    /// refresh only because these notifications follow the base ones.
    /// </summary>
    protected override void OnChange(object sender, EventArgs args)
    {
        base.OnChange(sender, args);
        OnPropertyChanged("Title");
        OnPropertyChanged("TitleOnly");
        OnPropertyChanged("ProgressAndLabel");
    }
}
