namespace LuxMod.Survivors.Lux.Components
{
    public class LuxLobbyVoice : UnityEngine.MonoBehaviour
    {
        public string soundString = "Play_Lux_vo_Move2DFirst";
        void OnEnable()
        {
            // Plays on every enable. An empty string plays nothing.
            if (!string.IsNullOrEmpty(soundString)) RoR2.Util.PlaySound(soundString, gameObject);
        }
    }
}
