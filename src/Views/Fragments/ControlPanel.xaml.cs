/*
 * Backs the panel with a ControlPanelModel given a new DialogService, and lets a left-button press
 * drag the host window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ELSAZO.App.Services;
using ELSAZO.App.ViewModels;

namespace ELSAZO.App.Views.Fragments;

/// <summary>
/// ControlPanel.xaml에 대한 상호 작용 논리
/// </summary>
public partial class ControlPanel : UserControl
{
    private ControlPanelModel _vm;

    public ControlPanel()
    {
        InitializeComponent();
        _vm = new ControlPanelModel(new DialogService());
        DataContext = _vm;
    }

    private void DragPoint(object sender, MouseButtonEventArgs e)
    {
        // DragMove requires the left button to be down, and the null check covers a control that
        // is not hosted in a window.
        if (e.LeftButton == MouseButtonState.Pressed)
        {
            var window = Window.GetWindow(this);
            window?.DragMove();
        }
    }
}
