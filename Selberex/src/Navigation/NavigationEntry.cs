/*
 * Models one item of the navigation list: a name, a group, an icon path and a delegate that builds
 * a page when it is given the entry. Name and BadgeCount raise change notifications for bound
 * views, and setting the count also refreshes the derived badge visibility. Two entries are equal
 * when their names and groups match. A subclass adds a list of newsgroup names.
 */
using System.ComponentModel;
using System.Windows;
using Selberex.Models;
using Selberex.Panes;
using Selberex.Resources;
using Selberex.Util;

namespace Selberex.Navigation
{
    public class NavigationEntry : INotifyPropertyChanged
    { 
        private string _name;
        /// <summary>
        /// Set only in the constructor and exposed read-only through PageCreationDelegate.
        /// </summary>
        private readonly PageCreationDelegateType _pageCreationDelegate;
        private int _badgeCount;

        public NavigationEntry(string name, NavigationGroup navigationGroup, string iconPath,
                               PageCreationDelegateType pageCreationDelegate)
        {
            NavigationGroup = navigationGroup;
            IconPath = iconPath;
            _name = name;
            _pageCreationDelegate = pageCreationDelegate;
        }

        public NavigationGroup NavigationGroup { get; set; }
        public string IconPath { get; set; }

        public Visibility BadgeVisibility
        {
            // Zero or negative counts hide the badge: a count of 0 gives Hidden and a count of 3
            // gives Visible.
            get { return BadgeCount <= 0 ? Visibility.Hidden : Visibility.Visible; }
        }

        public int BadgeCount
        {
            get { return _badgeCount; }
            set
            {
                _badgeCount = value;
                OnPropertyChanged("BadgeCount");
                // BadgeVisibility has no setter, so the count setter must announce it too, or
                // bound badges would not show or hide.
                OnPropertyChanged("BadgeVisibility");
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        public PageCreationDelegateType PageCreationDelegate
        {
            get { return _pageCreationDelegate; }
        }

        public delegate object PageCreationDelegateType(NavigationEntry entry);

        public event PropertyChangedEventHandler PropertyChanged;

        public bool Equals(NavigationEntry other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // Icon path, badge count and page delegate play no part in equality.
            return Equals(other._name, _name) && Equals(other.NavigationGroup, NavigationGroup);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Because of this exact type check, a CustomCategoryNavigationItem argument is equal
            // here only when it is this same instance.
            if (obj.GetType() != typeof (NavigationEntry)) return false;
            return Equals((NavigationEntry) obj);
        }

        public override int GetHashCode()
        {
            // Hashes the same two fields that Equals compares, so equal entries hash alike; a null
            // name throws here.
            return (_name.GetHashCode()*397) ^ NavigationGroup.GetHashCode();
        }

        private void OnPropertyChanged(string propertyName)
        {
            // Copying the handler first keeps it from turning null between the check and the call.
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class CustomCategoryNavigationItem : NavigationEntry
    {
        private readonly System.Collections.Generic.List<string> _newsgroups = new System.Collections.Generic.List<string>();

        public CustomCategoryNavigationItem(string name, NavigationGroup navigationGroup, string iconPath,
                                            PageCreationDelegateType pageCreationDelegate) : base(name, navigationGroup, iconPath, pageCreationDelegate)
        {
        }

        /// <summary>
        /// Callers can add or remove names through this collection, but the list instance itself
        /// stays fixed.
        /// </summary>
        public System.Collections.Generic.ICollection<string> Newsgroups
        {
            get { return _newsgroups; }
        }
    }
}
