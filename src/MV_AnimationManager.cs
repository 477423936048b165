using System.Collections.Generic;
using LookingGlass;
using TMPro;
using TriLibCore.Interfaces;
using UnityEngine;

/// <summary>
/// Added to each loaded model: its animation clips, the dropdown that picks one, and playing it in
/// both windows.
/// </summary>
public class MV_AnimationManager : MonoBehaviour
{
    // The model's Animation, null when it has none.
    public Animation animComponent;
    public List<AnimationClip> anims = new List<AnimationClip>();

    public void SetupAnimations(GameObject model, IRootModel rootModel)
    {
        animComponent = model.GetComponent<Animation>();
        anims.Clear();

        if (animComponent != null)
        {
            foreach (AnimationState state in animComponent)
            {
                anims.Add(state.clip);
            }
        }
    }

    public void PopulateAnimsDropdown(TMP_Dropdown dropdown, InterProcessCommunicator ipc, bool isLkg)
    {
        // The dropdown is shared by all models, so the last model's listener is replaced.
        dropdown.onValueChanged.RemoveAllListeners();
        dropdown.ClearOptions();

        foreach (AnimationClip clip in anims)
        {
            dropdown.options.Add(new TMP_Dropdown.OptionData(clip.name));
        }

        dropdown.onValueChanged.AddListener(index => PlayAnimation(anims[index].name, ipc, isLkg));
    }

    public void PlayAnimation(string animName, InterProcessCommunicator ipc, bool isLkg)
    {
        animComponent.clip = anims.Find(clip => clip.name == animName);
        animComponent.Play();

        // The desktop window tells the holographic window to play the same clip.
        if (!isLkg)
        {
            MV_LoadModel.MessagePlayAnimation messageData = new MV_LoadModel.MessagePlayAnimation();
            messageData.animName = animName;
            ipc.SendData(messageData.AsMessageObjectString());
        }
    }
}
