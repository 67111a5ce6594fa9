/*
 * Settings panel made of tabs. Each TabData wires its button to open itself, and opening a tab
 * hides all tabs before showing the chosen one. Opening the panel selects the first interactable
 * tab. A tab marked non-interactable stays disabled and hidden even when asked to activate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrameS;
using UnityEngine;

namespace Dalvatro
{
    public class PanelSettings : AbstractPanel
    {
        [Serializable]
        public class TabData
        {
            [SerializeField] AbstractButton tabButton;
            [SerializeField] GameObject tabSelectedImage;
            [SerializeField] GameObject tabContent;

            PanelSettings parent;

            /// <summary>
            /// Must run before any tab click; Start does it for every listed tab.
            /// </summary>
            public void Init(PanelSettings parent)
            {
                this.parent = parent;
                tabButton.AddOnClickListener(OnSelection);
            }

            void OnSelection()
            {
                parent.OpenTab(this);
            }

            /// <summary>
            /// For a non-interactable tab, enable is ignored: its button is disabled and its
            /// highlight and content stay hidden.
            /// </summary>
            public void SetActive(bool enable)
            {
                if(interactible)
                {
                    tabButton.SetInteractable(true);
                    tabSelectedImage.SetActive(enable);
                    tabContent.SetActive(enable);
                } else
                {
                    tabButton.SetInteractable(false);
                    tabSelectedImage.SetActive(false);
                    tabContent.SetActive(false);
                }
                
            }

            /// <summary>
            /// Tabs set to false are never shown and are skipped when the panel picks its first
            /// tab.
            /// </summary>
            public bool interactible = true;
        }
        
        [SerializeField] List<TabData> tabs = new List<TabData>();

        void Start()
        {
            foreach (var item in tabs)
            {
                item.Init(this);
            }
        }

        /// <summary>
        /// A null tab leaves every tab closed, which happens when no tab is interactable.
        /// </summary>
        void OpenTab(TabData tabToOpen)
        {
            foreach (var item in tabs)
            {
                item.SetActive(false);
            }
            if(tabToOpen!=null)
                tabToOpen.SetActive(true);
        }

        public override void Open()
        {
            this.gameObject.SetActive(true);
            var tabToOpen = tabs.FirstOrDefault(t => t.interactible);
            OpenTab(tabToOpen);
        }

        public override void Close()
        {
            this.gameObject.SetActive(false);
        }

        public override bool IsOpen()
        {
            return this.gameObject.activeInHierarchy;
        }
    }
}
