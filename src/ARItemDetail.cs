/*
 * Plays one of the current ARItem's narration clips through a single AudioSource. Each play method
 * swaps in the matching clip and restarts playback, and stopAudio halts it. setaritem must be
 * called first, since every play method reads CurrentARItem.
 */
using UnityEngine;

/// <summary>
/// AR详情面板的脚本
/// </summary>
public class ARItemDetail : MonoBehaviour {

    public AudioSource audio;

    ARItem CurrentARItem;

    public void setaritem(ARItem aRItem)
    {
        CurrentARItem = aRItem;
    }

    /**
     * 中文讲解
     */
    public void animalCh()
    {
        audio.clip = CurrentARItem.AudioCn;
        audio.Play();
    }
    /**
     * 英文讲解
     */
    public void animalEn()
    {
        audio.clip = CurrentARItem.AudioEn;
        audio.Play();
    }

    /**
     * 常识
     */
    public void animalComm()
    {
        audio.clip = CurrentARItem.AudioCommon;
        audio.Play();
    }

    /**
     * 故事
     */
    public void animalStory()
    {
        audio.clip = CurrentARItem.AudioStory;
        audio.Play();
    }

    /**
     * 百科
     */
    public void animalCyclopedoia()
    {
        audio.clip = CurrentARItem.AudioCyclopedia;
        audio.Play();
    }

    public void stopAudio()
    {
        audio.Stop();
    }
}
