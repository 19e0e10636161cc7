/*
 * Simulates a dial padlock: rotation input builds up until it passes step, then the dial moves one
 * number in that direction, wrapping between 0 and maxValue. Each combination entry must be
 * reached while turning in the expected direction, and the expected direction flips after each
 * match. Turning the other way resets progress. The distance to the next target sets the click
 * pitch, and matching every entry opens the lock and returns the player to movement.
 */
using UnityEngine;

public class Padlock : MonoBehaviour
{
    public int[] combination;
    public int maxValue;
    public float step;

    [Header("Sound")]
    public int pitchThreashold = 10;
    public float maxPitch = 5f;
    public AudioClip clickSound;
    public AudioClip unlockSound;
    public AudioClip lockSound;
    AudioSource source;

    [Header("DEBUG")]
    [SerializeField]
    private float currentValue;
    [SerializeField]
    private int currentStep;
    [SerializeField]
    private int nSolved;
    [SerializeField]
    private int dir;
    [SerializeField]
    private float distance;
    [SerializeField]
    private bool isLocked;

    public float Distance => distance;

    private void Awake()
    {
        source = GetComponent<AudioSource>();
    }

    private void Start()
    {
        dir = 1;
        isLocked = true;
    }

    public void StartLockpicking()
    {
        if (isLocked)
            PlayerController.StartLockpicking(this);
    }

    /// <summary>
    /// Zero input is ignored so an idle stick neither moves the dial nor resets direction.
    /// </summary>
    public void Rotate(float input)
    {
        if (input == 0)
            return;

        int sign = System.Math.Sign(input);
        currentValue += input;

        //step size check
        if (Mathf.Abs(currentValue) > step)
        {
            bool solved = false;
            //update step
            currentStep += sign;

            // With maxValue 9, stepping down from 0 gives 9 and stepping up from 9 gives 10 % 10 =
            // 0.
            if (currentStep < 0) currentStep = maxValue;
            else currentStep %= maxValue + 1;

            //reset step counter
            currentValue = 0;

            //reset lock if direction changed
            if (sign != dir)
            {
                // The first notch in the other direction still moves the dial, clears all
                // progress, and makes that direction the expected one.
                ResetLock(sign);
                return;
            }

            //check for correct step
            if (currentStep == combination[nSolved])
            {
                //play sound
                solved = true;
                PlayUnlockSound();
                //record corrcet step and reverse direction
                nSolved++;
                dir *= -1;
                Debug.Log("Unlock step: " + nSolved + "/" + combination.Length);

                // The required direction has already flipped, so Unlock runs on the notch that
                // matches the last entry.
                if (nSolved == combination.Length) Unlock();
            }

            //stop when fully solved
            if (nSolved >= combination.Length)
                return;

            //calculate the distance from the solved step
            int nextDir = currentStep > combination[nSolved] ? -1 : 1;

            //select the smallest distance with same orientation
            if (nextDir == dir)
                distance = Mathf.Abs(currentStep - combination[nSolved]);
            else
                distance = Mathf.Abs(currentStep + nextDir * (maxValue + 1) - combination[nSolved]);

            // Distance counts notches to the next target in the expected direction: with maxValue
            // 9, currentStep 7, target 2 and dir 1, nextDir is -1, so distance is |7 - 10 - 2| =
            // 5, matching 8, 9, 0, 1, 2.
            if (!solved)
                PlayClickSound();
        }
    }

    private void PlayClickSound()
    {
        // Closer targets click lower: with maxPitch 5, distance 5 gives pitch 1 and distance 1
        // gives the floor of 0.2.
        source.pitch = Mathf.Clamp(distance / maxPitch, 0.2f, 1f);
        source.PlayOneShot(clickSound);
    }

    private void PlayUnlockSound()
    {
        source.pitch = 1;
        source.PlayOneShot(unlockSound);
    }

    private void PlayLockSound()
    {
        source.pitch = 1;
        source.PlayOneShot(lockSound);
    }

    private void ResetLock(int newDir)
    {
        dir = newDir;
        nSolved = 0;
        Debug.Log("Reset lock");
        PlayLockSound();
    }

    private void Unlock()
    {
        Debug.Log("Unlock!");
        isLocked = false;
        PlayerController.ChangeState(PlayerController.State.Moving);

        GetComponent<Interactable>().SetInteractable(false);
    }
}
