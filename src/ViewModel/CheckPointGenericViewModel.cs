/*
 * Represents one checkable tree entry that holds a text to show and a separate value to store, and
 * it starts unchecked. Each property keeps its value through the base class Get/Set pair, keyed by
 * the property expression.
 */
using JALLATIX.CU.Common.ViewModel;

namespace JALLATIX.CU.CheckPoint.ViewModel
{
    public class CheckPointGenericViewModel : TreeItemViewModelBase
    {
        /// <param name="disPlay">需要展示的item的值</param>
        /// <param name="value">需要保存的item的值</param>
        public CheckPointGenericViewModel(string disPlay, string value)
        {
            this.IsChecked = false;
            this.DisPlay = disPlay;
            this.Value = value;
        }
        /// <summary>
        /// 需要展示的item的值
        /// </summary>
        public string DisPlay
        {
            get { return Get(() => DisPlay); }
            set { Set(() => DisPlay, value); }
        }
        /// <summary>
        /// 需要保存的item的值
        /// </summary>
        public string Value
        {
            get { return Get(() => Value); }
            set { Set(() => Value, value); }
        }


        /// <summary>
        /// Overrides the base display text with its own stored value. The constructor does not fill
        /// it, and it is kept apart from DisPlay.
        /// </summary>
        public override string DisplayText
        {
            get { return Get(() => DisplayText); }
            set { Set(() => DisplayText, value); }
        }
    }
}
