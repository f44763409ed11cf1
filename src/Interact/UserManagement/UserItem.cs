using UnityEngine;
using UnityEngine.UI;

namespace Interact.UserManagement
{
    /// <summary>
    /// One entry of the user selector's list: a toggle labelled with the user's name. Turning it on raises
    /// OnUserSelected with its user.
    /// </summary>
    public class UserItem : MonoBehaviour
    {
        public delegate void UserSelectedHandler(object p_item, User p_user);

        private User m_user;

        public event UserSelectedHandler OnUserSelected;

        public User User
        {
            get => m_user;
            set
            {
                m_user = value;
                Text l_label = GetComponentInChildren<Text>();
                if (l_label != null)
                {
                    l_label.text = value.name;
                }
            }
        }

        private Toggle Toggle => GetComponentInChildren<Toggle>();

        private void Awake()
        {
            Toggle.onValueChanged.AddListener(OnToggled);
        }

        public void SetGroup(ToggleGroup p_group)
        {
            Toggle.group = p_group;
        }

        private void OnToggled(bool p_isOn)
        {
            if (p_isOn)
            {
                OnUserSelected?.Invoke(this, m_user);
            }
        }
    }
}
