/*
 * Keeps a list of pages and makes one page active at a time. SetPage calls BeforeClose on the
 * outgoing page, activates only the new page's GameObject and then calls JustOpened on it. Pages
 * are found by GameObject name, with the first match used, and can be added or removed at runtime.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Dorlenia;

namespace Dalvatro
{
    public class PageManager : SingleAccessPoint<PageManager>
    {
        /// <summary>
        /// Can be read from outside but is set only by SetPage and cleared by Unregister when that
        /// page leaves.
        /// </summary>
        [field: SerializeField][field: DisableInInspector] public Page currentPage { get; private set; }

        [SerializeField] private List<Page> pages = new List<Page>();

        public void SetPage(Page newPage)
        {
            if (currentPage != null)
            {
                currentPage.BeforeClose();
            }

            currentPage = newPage;
            // Passing null deactivates every registered page.
            foreach (Page page in pages)
            {
                page.gameObject.SetActive(page == currentPage);
            }

            if (currentPage != null)
            {
                currentPage.JustOpened();
            }
        }

        public Page SetPageByName(string newPageName)
        {
            Page newPage = GetPageByName(newPageName);
            if (newPage == null)
            {
                // A missing name is logged but still passed to SetPage, so the current page closes
                // and all pages are hidden.
                Debug.LogError($"page ({newPageName}) not found");
            }
            SetPage(newPage);
            return newPage;
        }

        public Page GetPageByName(string pageName)
        {
            return pages.FirstOrDefault(x => x.name == pageName);
        }

        public void Register(Page page)
        {
            // Destroyed pages compare equal to null in Unity and are removed before the duplicate
            // check.
            CleanUpList();
            if (!pages.Contains(page))
            {
                pages.Add(page);
            }
        }

        public void Unregister(Page page)
        {
            pages.Remove(page);
            if (currentPage == page)
            {
                currentPage = null;
            }
        }

        private void CleanUpList()
        {
            pages.RemoveAll(x => x == null);
        }
    }
}
