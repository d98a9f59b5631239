/*
 * Declares a header control with no behaviour of its own. Its dependency properties hold the
 * content placed in the total, title, back, detail and refresh slots, plus the command for
 * refreshing, so a page can fill them from XAML or bindings.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ELSAZO.App.Views.Fragments;

/// <summary>
/// TitleControl.xaml에 대한 상호 작용 논리
/// </summary>
public partial class TitleControl : UserControl
{
    public TitleControl()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Each registration name must match its wrapper property's name, because XAML and bindings
    /// resolve the property through this string rather than through the CLR accessor.
    /// </summary>
    public static readonly DependencyProperty TotalContentProperty =
        DependencyProperty.Register("TotalContent", typeof(object), typeof(TitleControl), new PropertyMetadata(null));

    public static readonly DependencyProperty TitleContentProperty =
        DependencyProperty.Register("TitleContent", typeof(object), typeof(TitleControl), new PropertyMetadata(null));

    /// <summary>
    /// Slots are typed object so a caller may supply text or a full element, and with the null
    /// default an unset slot stays empty.
    /// </summary>
    public object TitleContent
    {
        get { return GetValue(TitleContentProperty); }
        set { SetValue(TitleContentProperty, value); }
    }

    public object TotalContent
    {
        get { return GetValue(TotalContentProperty); }
        set { SetValue(TotalContentProperty, value); }
    }

    /// <summary>
    /// The getter casts the stored value to ICommand and returns null when nothing was assigned,
    /// since the metadata default is null.
    /// </summary>
    public static readonly DependencyProperty RefreshCommandProperty =
        DependencyProperty.Register("RefreshCommand", typeof(ICommand), typeof(TitleControl), new PropertyMetadata(null));

    public static readonly DependencyProperty BackContentProperty =
        DependencyProperty.Register("BackContent", typeof(object), typeof(TitleControl), new PropertyMetadata(null));

    public static readonly DependencyProperty DetailContentProperty =
        DependencyProperty.Register("DetailContent", typeof(object), typeof(TitleControl), new PropertyMetadata(null));

    public static readonly DependencyProperty RefreshContentProperty =
        DependencyProperty.Register("RefreshContent", typeof(object), typeof(TitleControl), new PropertyMetadata(null));
    
    public ICommand RefreshCommand
    {
        get { return (ICommand)GetValue(RefreshCommandProperty); }
        set { SetValue(RefreshCommandProperty, value); }
    }

    public object BackContent
    {
        get { return GetValue(BackContentProperty); }
        set { SetValue(BackContentProperty, value); }
    }

    public object DetailContent
    {
        get { return GetValue(DetailContentProperty); }
        set { SetValue(DetailContentProperty, value); }
    }

    public object RefreshContent
    {
        get { return GetValue(RefreshContentProperty); }
        set { SetValue(RefreshContentProperty, value); }
    }
}
