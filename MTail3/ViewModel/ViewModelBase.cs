namespace MTail3.ViewModel
{
    /// <summary>
    /// ビューモデルの基底クラス
    /// </summary>
    public class ViewModelBase : Livet.ViewModel
    {
    }
}
