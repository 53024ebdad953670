using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.SlotMachineLogic
{
    /// <summary>
    /// Makes dialogs from their prefabs and shows them one at a time, in the order they were
    /// queued; a high-priority dialog shows at once over the open ones. A dialog that hides itself
    /// while another opens over it lets that one show. Modal dialogs sit behind UILogic's modal
    /// background, the others behind its hidden one.
    /// </summary>
    public class DialogManager
    {
        private const string DefaultFolder = "DialogPrefabs/";

        private readonly UILogic ui;

        private readonly List<DialogView> current = new List<DialogView>();

        private readonly List<DialogView> queued = new List<DialogView>();

        /// <summary>
        /// Set while an out-of-credits dialog has been queued.
        /// </summary>
        public bool OOC;

        /// <summary>
        /// Raised when a dialog opens while none was open.
        /// </summary>
        public event Action OnShowDialogs;

        /// <summary>
        /// Raised when the last open dialog closes and none is left waiting.
        /// </summary>
        public event Action OnCloseDialogs;

        public DialogManager(UILogic ui)
        {
            this.ui = ui;
            ui.StartCoroutine(ShowNextEachFrame());
        }

        /// <summary>
        /// Instantiates Resources folder + prefabName under the dialog layer, named as the prefab and
        /// active as it is (dialogs' Init finds their children before they are queued); Queue hides
        /// it until its turn.
        /// </summary>
        public T CreateDialog<T>(string prefabName, string folder = DefaultFolder) where T : DialogView
        {
            GameObject prefab = Resources.Load(folder + prefabName) as GameObject;
            if (prefab == null)
            {
                Debug.LogError("Dialog prefab not found: " + folder + prefabName);
                return null;
            }
            GameObject go = (GameObject)UnityEngine.Object.Instantiate(prefab);
            go.name = prefabName.Substring(prefabName.LastIndexOf('/') + 1);
            SetParentFor(go);
            T dialog = go.GetComponent<T>() ?? go.AddComponent<T>();
            dialog.Owner = this;
            return dialog;
        }

        /// <summary>
        /// A null prefab name means the prefab named like the dialog's type. The caller sets the
        /// dialog up (its Init) once this returns, so it waits as created and is queued on the next
        /// frame.
        /// </summary>
        public T CreateAndQueueDialog<T>(string prefabName = null, bool isHighPriority = false, string folder = DefaultFolder) where T : DialogView
        {
            T dialog = CreateDialog<T>(prefabName ?? typeof(T).Name, folder);
            if (dialog != null)
            {
                queued.Add(dialog);
                ui.StartCoroutine(QueueNextFrame(dialog, isHighPriority));
            }
            return dialog;
        }

        private IEnumerator QueueNextFrame(DialogView dialog, bool isHighPriority)
        {
            yield return null;
            // Not where it has been shown or closed meanwhile.
            if (queued.Remove(dialog) && dialog != null)
            {
                Queue(dialog, isHighPriority);
            }
        }

        public void SetParentFor(GameObject dialog)
        {
            GameObject layer = ui.DialogLayer != null ? ui.DialogLayer : ui.gameObject;
            dialog.transform.SetParent(layer.transform, false);
        }

        /// <summary>
        /// Open dialogs marked destroyOnNewDialogQueued close first. The dialog then shows at once
        /// if it is high priority or nothing is open, else it waits behind the queued ones.
        /// </summary>
        public void Queue(DialogView dialog, bool isHighPriority = false)
        {
            if (dialog == null)
            {
                return;
            }
            dialog.Owner = this;
            foreach (DialogView open in current.ToArray())
            {
                if (open != null && open.destroyOnNewDialogQueued)
                {
                    current.Remove(open);
                    open.Close();
                }
            }
            if (isHighPriority || current.Count == 0)
            {
                Show(dialog);
            }
            else
            {
                dialog.gameObject.SetActive(false);
                queued.Add(dialog);
            }
        }

        public List<DialogView> GetCurrentDialogs()
        {
            current.RemoveAll(d => d == null);
            return new List<DialogView>(current);
        }

        public List<DialogView> GetQueuedDialogs()
        {
            queued.RemoveAll(d => d == null);
            return new List<DialogView>(queued);
        }

        /// <summary>
        /// True when a dialog of the type is open or waiting.
        /// </summary>
        public bool HasDialogQueued(Type type)
        {
            return GetCurrentDialogs().Exists(type.IsInstanceOfType) || GetQueuedDialogs().Exists(type.IsInstanceOfType);
        }

        public DialogView GetCurrentDialogOfType(Type type)
        {
            return GetCurrentDialogs().Find(type.IsInstanceOfType);
        }

        /// <summary>
        /// Drops the waiting dialogs, then closes the open ones through their own Close.
        /// </summary>
        public void CloseAllDialogs()
        {
            foreach (DialogView dialog in GetQueuedDialogs())
            {
                UnityEngine.Object.Destroy(dialog.gameObject);
            }
            queued.Clear();
            foreach (DialogView dialog in GetCurrentDialogs())
            {
                dialog.Close();
                OnCloseDialog(dialog, false);
            }
        }

        /// <summary>
        /// Before a scene change: every dialog is destroyed at once, without its close animation
        /// or events.
        /// </summary>
        public void CloseForTransition()
        {
            List<DialogView> all = GetCurrentDialogs();
            all.AddRange(GetQueuedDialogs());
            current.Clear();
            queued.Clear();
            foreach (DialogView dialog in all)
            {
                UnityEngine.Object.Destroy(dialog.gameObject);
            }
            UpdateBackgrounds();
        }

        /// <summary>
        /// Takes a dialog out of the open or waiting ones without closing it.
        /// </summary>
        public void RemoveDialog(DialogView dialog)
        {
            queued.Remove(dialog);
            OnCloseDialog(dialog, true);
        }

        /// <summary>
        /// Called when a dialog is done; with showNext the first waiting dialog shows once none
        /// shows.
        /// </summary>
        public void OnCloseDialog(DialogView dialog, bool showNext)
        {
            if (!current.Remove(dialog))
            {
                return;
            }
            current.RemoveAll(d => d == null);
            if (showNext && ShowNext())
            {
                return;
            }
            UpdateBackgrounds();
            if (current.Count == 0 && queued.Count == 0 && OnCloseDialogs != null)
            {
                OnCloseDialogs();
            }
        }

        /// <summary>
        /// Shows the first waiting dialog where no open one shows: each has closed, or has hidden
        /// itself while another opens over it (as VIPEducationDialog's info does; it shows again
        /// once that one closes). True where one showed.
        /// </summary>
        private bool ShowNext()
        {
            queued.RemoveAll(d => d == null);
            if (queued.Count == 0 || current.Exists(d => d != null && d.gameObject.activeSelf))
            {
                return false;
            }
            DialogView next = queued[0];
            queued.RemoveAt(0);
            Show(next);
            return true;
        }

        private IEnumerator ShowNextEachFrame()
        {
            while (true)
            {
                yield return null;
                ShowNext();
            }
        }

        private void Show(DialogView dialog)
        {
            bool wasEmpty = current.Count == 0;
            current.Add(dialog);
            dialog.gameObject.SetActive(true);
            dialog.Open();
            UpdateBackgrounds();
            if (wasEmpty && OnShowDialogs != null)
            {
                OnShowDialogs();
            }
        }

        private void UpdateBackgrounds()
        {
            bool anyModal = current.Exists(d => d != null && d.modal);
            bool anyOther = current.Exists(d => d != null && !d.modal);
            if (anyModal && ui.ModalPrefab != null)
            {
                ui.ShowModalBG();
            }
            else
            {
                ui.HideModalBG();
            }
            if (anyOther && !anyModal && ui.HiddenModalBG != null)
            {
                ui.ShowHiddenModalBG();
            }
            else
            {
                ui.HideHiddenModalBG();
            }
        }
    }
}
