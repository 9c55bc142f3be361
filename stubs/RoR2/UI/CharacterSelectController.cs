// Stand-in for RoR2.UI.CharacterSelectController (the lobby's character select): plain C#, no
// game here. Selecting a survivor shows its display prefab in the scene, wearing the user's chosen
// skin, and builds the loadout panel for its body.
using UnityEngine;

namespace RoR2.UI
{
    public partial class CharacterSelectController : MonoBehaviour
    {
        public UserProfile userProfile = new UserProfile();
        public LoadoutPanelController loadoutPanel;
        public GameObject currentDisplay;

        private void Awake()
        {
            var canvas = new GameObject("CharacterSelectCanvas", typeof(RectTransform), typeof(Canvas));
            canvas.transform.SetParent(transform, false);
            var panel = new GameObject("LoadoutPanel", typeof(RectTransform));
            panel.transform.SetParent(canvas.transform, false);
            loadoutPanel = panel.AddComponent<LoadoutPanelController>();
        }

        /// <summary>Shows the survivor's display model (replacing the one shown) and its body's loadout.</summary>
        public void SelectSurvivor(SurvivorDef survivorDef)
        {
            if (currentDisplay) Destroy(currentDisplay);
            currentDisplay = null;
            var bodyIndex = survivorDef.bodyPrefab ? BodyCatalog.FindBodyIndex(survivorDef.bodyPrefab.name) : BodyIndex.None;
            if (survivorDef.displayPrefab)
            {
                currentDisplay = Instantiate(survivorDef.displayPrefab, transform.position, transform.rotation);
                var skins = currentDisplay.GetComponentInChildren<ModelSkinController>(true);
                if (skins) skins.ApplySkin((int)userProfile.loadout.bodyLoadoutManager.GetSkinIndex(bodyIndex));
            }
            loadoutPanel.SetDisplayData(new LoadoutPanelController.DisplayData { userProfile = userProfile, bodyIndex = bodyIndex });
        }
    }
}
