using UnityEngine;

/// <summary>
/// The box background, whose back wall moves to the depth chosen in the desktop window.
/// </summary>
public class DynamicBox : MonoBehaviour
{
    public Transform backWall;

    public void ChangeBackWallZ(float z)
    {
        MV_Environment.SetZ(backWall, z);
    }
}
