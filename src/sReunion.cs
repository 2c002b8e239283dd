/*
 * Plays a scripted scene on Start. It locks input, restores temperature and energy, and puts away
 * a held item. One second later it dips to black, activates mk, hides the ragdoll and moves the
 * character to sebPosition with its appearance undone. PlayCutscene then cuts between cameras
 * using the ts delays and fovs values. It equips item 8 if the inventory holds 16 and item 0
 * otherwise, triggers that item, cuts to black and loads a scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class sReunion : MonoBehaviour
{
    // Start is called before the first frame update
    public sCharacterController cc;
    public sHUD hud;
    public sCharacterInteraction seb;
    public GameObject mk;
    public GameObject sebRagdoll;

    public Transform mkPosition;
    public Transform sebPosition;

    public sAltAppearance appearance;
    public sItemManager inventory;
    public sCameraSystem cam;

    public Transform wideShot;
    public Transform sebCam;
    public Transform mkCam;
    public Transform cutToBlack;

    public int faceSwitches = 2;
    public float[] ts;
    public float[] fovs;
    public int nextScene;

    IEnumerator Start()
    {
        cam = FindFirstObjectByType<sCameraSystem>();
        seb = FindFirstObjectByType<sCharacterInteraction>();
        cc = FindFirstObjectByType<sCharacterController>();
        appearance = FindFirstObjectByType<sAltAppearance>();
        inventory = FindFirstObjectByType<sItemManager>();
        hud = FindFirstObjectByType<sHUD>();

        sInputManager.players[0].lockInput = true;

        // Temperature is set to its limit, and energy is reset only when it is low.
        hud.temperature = hud.temperatureLimit;
        if (hud.LowEnergy())
        {
            hud.ResetEnergy();
        }

        if (inventory.holdingItem) inventory.PutAway(); //just in case youre woken up while seb cant see you

        yield return new WaitForSeconds(1);

        hud.DipToBlack(0.5f);

        // The swaps below happen 0.25 s after the dip starts.
        yield return new WaitForSeconds(0.25f);

        mk.SetActive(true);
        sebRagdoll.SetActive(false);


        // seb is activated only while its car's GuyActive is false.
        if (!seb.car.GuyActive)
        {
            seb.SetActive(true);
        }

        // Disabled before the transform is set, and left disabled for the rest of the scene.
        cc.enabled = false;

        cc.transform.position = sebPosition.position;
        cc.transform.rotation = sebPosition.rotation;

        appearance.UndoChange();
        for (int i = 0; i < appearance.guyTorso.childCount; i++)
        {
            appearance.guyTorso.GetChild(i).gameObject.SetActive(false);
        }

        hud.showInfo = false;

        StartCoroutine(PlayCutscene());
    }

    /// <summary>
    /// ts needs at least 5 entries and fovs needs faceSwitches + 1. With faceSwitches 2, fovs[1]
    /// and fovs[2] drive the two rounds of sebCam and mkCam cuts, each lasting ts[1].
    /// </summary>
    IEnumerator PlayCutscene()
    {
        yield return null;

        //camera zoom in
        sCameraSystem.SetPerspectiveImmediately(wideShot);
        sCameraSystem.RequestFOV(fovs[0], wideShot, 1);

        yield return new WaitForSeconds(ts[0]);

        //face switches

        for (int i = 0; i < faceSwitches; i++)
        {
            sCameraSystem.SetPerspectiveImmediately(sebCam);
            sCameraSystem.RequestFOV(fovs[i + 1], sebCam, 0.5f);
            yield return new WaitForSeconds(ts[1]);
            sCameraSystem.SetPerspectiveImmediately(mkCam);
            sCameraSystem.RequestFOV(fovs[i + 1], mkCam, 0.5f);
            yield return new WaitForSeconds(ts[1]);
        }

        sCameraSystem.SetPerspectiveImmediately(sebCam);

        yield return new WaitForSeconds(ts[2]);

        //initiate the ending



        //camera zoom in
        sCameraSystem.RequestFOV(fovs[0], sebCam, 20);
        //equip seb's hands 

        int itemID = 0;

        if (inventory.inventory.Contains(16))
        {
            itemID = 8;
        }


        inventory.EquipItem(itemID);

        yield return new WaitForSeconds(ts[3]);

        // The held item gets a ButtonPressed message as if used, and no receiver is required.
        inventory.heldItem.SendMessage("ButtonPressed", inventory, SendMessageOptions.DontRequireReceiver);

        yield return new WaitForSeconds(ts[4]);

        //less zoom
        sCameraSystem.SetPerspectiveImmediately(cutToBlack);

        yield return new WaitForSeconds(2);

        //loads specified levels regardless of what the scene/items of the actual job result was
        if (itemID != 8)
        {
            // The nextScene set in the inspector is used only when item 8 was equipped.
            nextScene = 0;
        }

        SceneManager.LoadScene(nextScene);
    }
}
