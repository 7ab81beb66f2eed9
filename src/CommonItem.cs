/*
 * Holds one node of a display tree: a name, a content string, a parent link, a child list and a
 * HasChild flag. These links are independent of each other. Assigning Parent does not add the node
 * to the parent's Children, and HasChild is stored as given rather than derived from Children, so
 * code that builds a tree must keep the three consistent itself. The property setters only store
 * values. PropertyChanged is raised only when a caller invokes NotifyPropertyChanged with a
 * property name.
 */
using System.Collections.Generic;


using System.ComponentModel;


namespace RenriTor.ExportRawDataTools
{
    /// <summary>
    /// 通用的 TreeItem 类
    /// ItemContent 和 ItemName 对应各自的类型的属性
    /// </summary>
    public class CommonItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts as an empty list, so Children is non-null unless a caller assigns null.
        /// </summary>
        private List<CommonItem> _children = new List<CommonItem>();
        public List<CommonItem> Children
        {
            get { return _children; }
            set
            {
                if (_children != value)
                {
                    _children = value;
                }
            }
        }

        private string _itemContent;
        public string ItemContent
        {
            get { return _itemContent; }
            set
            {
                if (_itemContent != value)
                {
                    _itemContent = value;
                }
            }
        }

        private string _itemName;
        public string ItemName
        {
            get { return _itemName; }
            set
            {
                if (_itemName != value)
                {
                    _itemName = value;
                }
            }
        }
        
        private bool _hasChild;
        public bool HasChild
        {
            get { return _hasChild; }
            set
            {
                if (_hasChild != value)
                {
                    _hasChild = value;
                }
            }
        }

        private CommonItem _parent;
        public CommonItem Parent
        {
            get { return _parent; }
            set
            {
                if (_parent != value)
                {
                    _parent = value;
                }
            }
        }

        /// <summary>
        /// 属性变更事件
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 通知PropertyChanged事件
        /// </summary>
        /// <param name="propertyName">Property Name</param>
        public void NotifyPropertyChanged(string propertyName)
        {
            // The null check skips raising the event when nothing has subscribed.
            if (this.PropertyChanged != null)
                this.PropertyChanged(this,new PropertyChangedEventArgs(propertyName));
        }
    }
}
