/*
 * Dialog content that shows the current network session's join code and password, and the session
 * project's name, date and preview image. It refreshes once in Start and again on every
 * ModelUpdated of the application's network model, and it unsubscribes in OnDestroy. The copy
 * button puts the session ID and password on the system clipboard. The mail button opens a mailto
 * URL prefilled with an invitation. A preview image is cropped around its centre to the image
 * component's aspect ratio before it becomes a sprite.
 */
using System.IO;
using System.Linq;
using System.Text;
using GARTATRO.RuntimeEditor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace XRTwin.Network.UI
{
    public class LobbySessionDialogContent : DialogContent
    {
        [SerializeField]
        private XRApplication m_application = null;
        [SerializeField]
        private XRTwinProjectManager m_projects = null;

        [SerializeField]
        private TMP_Text m_sessionIdText = null;
        [SerializeField]
        private TMP_Text m_passwordText = null;
        [SerializeField]
        private TMP_Text m_projectNameText = null;
        [SerializeField]
        private TMP_Text m_projectDateText = null;
        [SerializeField]
        private Image m_projectImage = null;
        [SerializeField]
        private GameObject m_defaultProjectImage = null;
        [SerializeField]
        private Button m_copyButton = null;
        [SerializeField]
        private Button m_mailButton = null;

        private string m_userName = string.Empty;

        protected override void Start()
        {
            base.Start();

            Refresh(m_application.NetworkDataModel);
            m_application.NetworkDataModel.ModelUpdated += Refresh;

            m_copyButton.onClick.AddListener(CopySessionInfos);
            m_mailButton.onClick.AddListener(SendSessionInfos);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            m_application.NetworkDataModel.ModelUpdated -= Refresh;
        }

        private void Refresh(IReadOnlyNetworkDataModel p_model)
        {
            // The project is matched by Guid; when none matches, the name, date and image keep
            // whatever they showed before.
            var l_project = m_projects.XRTwinProjects.FirstOrDefault(p_project => p_project.Guid == p_model.Project);
            GARTATRO.XRSuite.Launcher.LauncherItemData l_launcherItem =
                l_project != null ? XRLauncherController.CreateLauncherItemData(l_project) : null;
            if (l_launcherItem != null)
            {
                m_projectNameText.text = l_launcherItem.Name;
                m_projectDateText.text = l_launcherItem.ModifyDate.ToShortDateString();

                if (File.Exists(l_launcherItem.PreviewImagePath) &&
                    GARTATRO.Tools.Utility.LoadImage(l_launcherItem.PreviewImagePath, out Texture2D l_image))
                {
                    SetPreviewImage(l_image);
                }
                else
                {
                    // The placeholder appears only when no earlier preview sprite exists;
                    // otherwise the previous preview stays visible.
                    m_defaultProjectImage.SetActive(m_projectImage.sprite == null);
                }
            }

            m_sessionIdText.text = p_model.JoinCode;
            // "-" stands in on screen for an empty or missing password.
            m_passwordText.text = string.IsNullOrEmpty(p_model.Password) ? "-" : p_model.Password;
        }

        /// <summary>
        /// Reads the texts currently displayed, so copying and mailing use exactly what the dialog
        /// shows, including the "-" password.
        /// </summary>
        private string GetSessionInfos()
        {
            StringBuilder l_sessionByUserSB = new StringBuilder();

            l_sessionByUserSB.AppendFormat(
                "Session ID : {0}\nPassword : {1}",
                m_sessionIdText.text,
                m_passwordText.text
            );

            return l_sessionByUserSB.ToString();
        }

        private void CopySessionInfos()
        {
            // systemCopyBuffer writes to the OS clipboard.
            GUIUtility.systemCopyBuffer = GetSessionInfos();
        }

        private void SendSessionInfos()
        {
            string l_subject = "[XR Twin] XR session invitation " + m_sessionIdText.text;
            StringBuilder l_bodySB = new StringBuilder();

            l_bodySB.AppendFormat(
                "{0} invites you to an XR Twin meeting.",
                m_application.NetworkDataModel.CurrentClient.name);
            // "%0D%0A" is a URL-encoded CR LF line break. The body gets a blank line, the session
            // info, a blank line, the import notice, a line break and then the last argument.
            l_bodySB.AppendFormat(
                "{0}{0}{1}{0}{0}{2}{0}{3}",
                "%0D%0A",
                GetSessionInfos(),
                ("Make sure that project '" + m_projectNameText.text + "' is imported in your XR Twin project launcher before joining the meeting."),
                "https://docs.example/documentation/xrtwin/multiuserCollaboration.html"
            );
            // Converts the raw newline that GetSessionInfos puts between ID and password into the
            // same encoded line break.
            l_bodySB.Replace("\n", "%0D%0A");

            Application.OpenURL("mailto:?subject=" + l_subject + "&body=" + l_bodySB.ToString());
        }

        private void SetPreviewImage(Texture2D p_texture2D)
        {
            Rect l_previewRect = m_projectImage.rectTransform.rect;

            // A 1000×500 texture in a 300×300 preview (ratio 1) is wider than the preview, so x
            // becomes 500×1 = 500 and the crop is 500×500. A 400×800 texture is taller, so y
            // becomes 400/1 = 400 and the crop is 400×400.
            Vector2 l_cropRatio = new Vector2(p_texture2D.width, p_texture2D.height);
            float l_previewWidthHeightRatio = l_previewRect.width / l_previewRect.height;

            if ((float)p_texture2D.width / p_texture2D.height < l_previewWidthHeightRatio)
                l_cropRatio.y = (p_texture2D.width * 1f) / l_previewWidthHeightRatio;
            else
                l_cropRatio.x = p_texture2D.height * l_previewWidthHeightRatio;

            p_texture2D = CropTexture(p_texture2D, l_cropRatio);

            Sprite l_Sprite = Sprite.Create(
                p_texture2D,
                new Rect(0, 0, p_texture2D.width, p_texture2D.height),
                new Vector2(0.5f, 0.5f)
            );

            m_projectImage.sprite = l_Sprite;
            // preserveAspect keeps the cropped sprite from being stretched if the rect's size
            // changes later.
            m_projectImage.preserveAspect = true;
            m_defaultProjectImage.SetActive(false);
        }

        private Texture2D CropTexture(Texture2D p_texture, Vector2 p_crop)
        {
            // Clamping keeps the crop within the source texture, so GetPixels below never reads
            // outside it.
            p_crop.x = Mathf.Clamp(p_crop.x, 0, p_texture.width);
            p_crop.y = Mathf.Clamp(p_crop.y, 0, p_texture.height);

            Rect l_rect = new Rect();
            // The float crop size is truncated to whole pixels.
            Texture2D l_newTexture = new Texture2D((int)p_crop.x, (int)p_crop.y);

            // With a zero width or height the rect stays empty, and the copy below reads a
            // zero-sized block.
            if (p_crop.x != 0 && p_crop.y != 0)
            {
                // Centres the crop: a 500-pixel width taken from a 1000-pixel texture starts at x
                // = 250.
                l_rect.x = (p_texture.width - p_crop.x) / 2;
                l_rect.y = (p_texture.height - p_crop.y) / 2;
                l_rect.width = p_crop.x;
                l_rect.height = p_crop.y;
            }
            l_newTexture.SetPixels(p_texture.GetPixels(
                Mathf.FloorToInt(l_rect.x),
                Mathf.FloorToInt(l_rect.y),
                Mathf.FloorToInt(l_rect.width),
                Mathf.FloorToInt(l_rect.height)));

            // Apply uploads the copied pixels so the new texture can be drawn.
            l_newTexture.Apply();

            return l_newTexture;
        }
    }
}
