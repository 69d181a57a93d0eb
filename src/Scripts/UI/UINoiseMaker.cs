/*
 * When clicked, plays the m_AudioID sound at the world origin.
 */
using UnityEngine;

public class UINoiseMaker : MonoBehaviour
{
    public string m_AudioID;

    public void OnClick()
    {
        AudioController.PlayAudio(m_AudioID, Vector3.zero);
    }
}
