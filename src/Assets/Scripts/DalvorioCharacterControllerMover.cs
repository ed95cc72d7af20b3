using UnityEngine;

/// <summary>
/// Moves a CharacterController component while avoiding multiple SimpleMove invocations per frame.
/// </summary>
public class DalvorioCharacterControllerMover : MonoBehaviour 
{
    //The CharacterController that will be used to move the character
    public CharacterController m_characterController;

    //Should we actually be moving?
    private bool m_shouldMove;

    //The vector that we will be using for the velocity
    private Vector3 m_speedVector;

    /// <summary>
    /// Get an DalvorioCharacterControllerMover associated with a CharacterController component
    /// </summary>
    /// <param name="obj">The GameObject that either contains the CharacterController already, or will</param>
    /// <returns>
    /// The DalvorioCharacterControllerMover corresponding. If there exists a DalvorioCharacterControllerMover component
    /// already attached to the GameObject, that component is returned. Otherwise, returns a new
    /// DalvorioCharacterControllerMover attached the object, which has its m_characterController set.
    /// </returns>
    public static DalvorioCharacterControllerMover GetOrAttachToCharacterController(GameObject obj)
    {
        if (null == obj)
        {
            return null;
        }

        //Look for the DalvorioCharacterControllerMover component, and return it if it is present
        var mover = obj.GetComponent<DalvorioCharacterControllerMover>();

        if (null != mover)
        {
            return mover;
        }

        //try to find the CharacterController component
        var characterController = obj.GetComponent<CharacterController>();

        // A mover is only ever added alongside an existing CharacterController; otherwise this
        // returns null.
        if (null == characterController)
        {
            return null;
        }

        //add a DalvorioCharacterControllerMover to the obj, initialize it, and return it
        mover = obj.AddComponent<DalvorioCharacterControllerMover>();
        mover.m_characterController = characterController;
        mover.m_speedVector = Vector3.zero;
        mover.m_shouldMove = false;

        return mover;
    }

    /// <summary>
    /// Calls the SimpleMove method on the character controller in LateUpdate.  Can be called multiple times per
    /// frame, with the velocity added for each call.  At the end of each frame, the accumulated velocity is applied
    /// and reset.
    /// </summary>
    /// <param name="speed">The velocity to add for this frame</param>
    public void SimpleMove(Vector3 speed)
    {
        //Add to the speed
        m_speedVector += speed;

        //Mark that the simple move should be done.
        m_shouldMove = true;
    }

    /// <summary>
    /// LateUpdate runs after every Update, so all SimpleMove calls made this frame are summed into
    /// one controller call. For example, (1,0,0) plus (0,0,2) applies (1,0,2).
    /// </summary>
    private void LateUpdate()
    {
        //If the component was not marked to move this frame, do not move it.
        if(!m_shouldMove)
        {
            return;
        }

        //Mark that the component was moved, because simple move has already been called (so further calls are not 
        //valid in this frame)
        m_shouldMove = false;

        //Do the simple move.
        m_characterController.SimpleMove( m_speedVector );

        //Reset the velocity to zero
        m_speedVector.x = 0;
        // Reset so that the next frame starts from zero velocity rather than re-applying this
        // frame's sum.
        m_speedVector.y = 0;
        m_speedVector.z = 0;
    }
}
