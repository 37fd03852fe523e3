/*
 * Holds one node of a tree of file types, with a name, a file type value, a parent link and child
 * nodes. Each node carries three tri-state check flags: IsChecked, IsCheckedPositive and
 * IsCheckedNegative. A leaf returns its stored flag, while a node with children works its flag out
 * from them on every read. A setter stores the value and raises change notifications up the Parent
 * chain, so SetParentToChildren must have linked the nodes for ancestors to refresh. OpenDocument
 * leaves are treated as unchecked and hidden while LibreOffice is unavailable.
 */
using IndexCommons.Models;
using IndexCommons.Parser;
using IndexCommons.Utils;
using Markdig.Syntax;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime;
using System.Windows;
using System.Windows.Controls;
using Syncfusion.Windows.Shared;


namespace Fenvalio
{
    public class FileTypeInfo : NotificationObject
    {
        private string fileTypeName;
        private bool? isChecked;
        private FileTypeInfo parent;
        private bool? isCheckedPositive;
        private bool? isCheckedNegative;
        private object fileType;

        public string FileTypeName { get => fileTypeName; set { fileTypeName = value; RaisePropertyChanged("FileTypeName"); } }
        /// <summary>
        /// Exactly one of ShowPositiveNegative and ShowCheckBox is not Collapsed, chosen by
        /// IsPositiveNegative. Hidden keeps the layout space for an OpenDocument leaf that cannot
        /// be used.
        /// </summary>
        public Visibility ShowPositiveNegative => !IsPositiveNegative ? Visibility.Collapsed : IsOpenDocumentAndIsNotInstalled ? Visibility.Hidden : Visibility.Visible;
        public Visibility ShowCheckBox => IsPositiveNegative ? Visibility.Collapsed : IsOpenDocumentAndIsNotInstalled ? Visibility.Hidden : Visibility.Visible;

        /// <summary>
        /// Read once, when the type is first initialised, so installing LibreOffice later has no
        /// effect until a restart.
        /// </summary>
        private static bool IsLibreOfficeInstalled = LibreOfficeConverter.IsLibreOfficeAvailable;
        public bool IsOpenDocumentAndIsNotInstalled { get => !(Children.Any()) && !IsLibreOfficeInstalled && ApplicationType == ApplicationType.OpenDocument; }
        public ApplicationType ApplicationType { get; set; }
        public FileTypeInfo Itself { get => this; }
        public bool? IsChecked
        {
            get => this.IsCheckedAnyVariable(x => x.IsChecked, isChecked);
            set
            {
                Action<bool?> setter = (x) => { isChecked = x; };
                this.SetCheckStatusAnyVariable(value, setter, "IsChecked");
            }
        }

        private void SetCheckStatusAnyVariable(bool? value, Action<bool?> setter, string eventName)
        {

            // A null value is stored as false, so the stored field itself is never indeterminate.
            // On a node with children the getter ignores this field.
            setter(value.GetValueOrDefault());
            var par = this;
            // Raises the event on this node and on every ancestor, because each parent's value is
            // derived from its children and the UI must read it again.
            while (par != null)
            {
                par.RaisePropertyChanged(eventName);
                par = par.Parent;
            }
        }

        private bool? IsCheckedAnyVariable(Func<FileTypeInfo, bool?> accessor, bool? defValue)
        {

            // A parent's state is derived from its children, skipping OpenDocument leaves that
            // cannot be used. It is true if all remaining children are true, including when none
            // remain. It is null if any child is true or null, since GetValueOrDefault(true)
            // counts null as true. Otherwise it is false. For example, children true and false
            // give null, and children false and false give false.
            if (Children.Count > 0)
            {
                var existingChildren = Children.Where(x => !x.IsOpenDocumentAndIsNotInstalled).ToArray();
                if (existingChildren.All(x => accessor(x).GetValueOrDefault()))
                {
                    return true;
                }
                else if (existingChildren.Any(x => accessor(x).GetValueOrDefault(true)) == true)
                {
                    return null;
                }
                else
                {
                    return false;
                }
            }
            else if (IsOpenDocumentAndIsNotInstalled)
            {
                return false;
            }
            return defValue;
        }

        public bool? IsCheckedNegative { 
            get => this.IsCheckedAnyVariable(x => x.IsCheckedNegative, isCheckedNegative);
            set
            {
                Action<bool?> setter = (x) => { isCheckedNegative = x; };
                this.SetCheckStatusAnyVariable(value, setter, "IsCheckedNegative");
            } }
        public bool? IsCheckedPositive { 
            get => this.IsCheckedAnyVariable(x => x.IsCheckedPositive, isCheckedPositive);
            set
            {
                Action<bool?> setter = (x) => { isCheckedPositive = x; };
                this.SetCheckStatusAnyVariable(value, setter, "IsCheckedPositive");
            } }

        /// <summary>
        /// Pre-order: applies the setter to this node first, then to each descendant in turn.
        /// </summary>
        public void SetRecursive(bool? value, Action<FileTypeInfo, bool?> setter)
        {
            setter(this, value);
            if(Children != null)
            {
                foreach (var child in Children)
                {
                    child.SetRecursive(value, setter);
                }
            }
        }
        public bool IsPositiveNegative { get; set; } = true;
        private ObservableCollection<FileTypeInfo> children;
        public ObservableCollection<FileTypeInfo> Children { get => children; set { children = value; RaisePropertyChanged("Children"); } }
        public FileTypeInfo Parent { get => parent; set { parent = value; RaisePropertyChanged("Parent"); } }
        public object FileType { get => fileType; set { fileType = value; RaisePropertyChanged("FileType"); } }
        private string fileTypePath;
        public string FileTypePath { get => fileTypePath; set { fileTypePath = value; RaisePropertyChanged("FileTypePath"); } }

        /// <summary>
        /// Links one level only, so grandchildren need their own call before change events can
        /// climb all the way to the root.
        /// </summary>
        public void SetParentToChildren()
        {
            if(Children != null)
            {
                foreach (var child in Children)
                {

                    child.Parent = this;
                }
            }

        }

    }
}
