/*
 * Simulates a combination dial. Rotate adds up input, and each time the total goes past step, the
 * dial moves one number in the input's direction, wrapping within 0..maxValue. Each combination
 * number must be reached while turning in the expected direction, and that direction flips after
 * every solved number; a tick the other way resets progress. After each tick it measures how far
 * the next number is along the current direction, and the click gets lower in pitch as the target
 * nears. Solving the last number unlocks the padlock and returns the player to Moving.
 */
using UnityEngine;

public class Padlock : MonoBehaviour
{
    public int[] combination;
    public int maxValue;

    public float step;    

    public AudioClip clickSound;
    public AudioClip unlockSound;
    public AudioClip lockSound;

    [Header("Sound")]
    public int pitchThreashold = 10;
    public float maxPitch = 5;

    AudioSource source;

    [Header("DEBUG")]
    [SerializeField] float currentValue;
    [SerializeField] int currentStep;
    [SerializeField] int nSolved;

    [SerializeField] int dir;

    [SerializeField] float distance;

    [SerializeField] bool isLocked;

    public float Distance { get { return distance; } }
    public bool IsLocked { get { return isLocked; } }


    void Awake()
    {
        source = GetComponent<AudioSource>();
    }
    void Start()
    {
        dir = 1;
        isLocked = true;
    }

    public void Rotate(float input)
    {
        if (input == 0)
            return;

        // The cast truncates, so input strictly between -1 and 1 gives inputDir 0.
        int inputDir = (int)Mathf.Clamp(input, -1, 1);
        currentValue += input;

        if (Mathf.Abs(currentValue) > step)
        {
            bool isSolved = false;

            currentStep += inputDir;

            // Below 0 wraps to maxValue, and above maxValue wraps through the modulo; with
            // maxValue 9, step 10 becomes 0.
            if (currentStep < 0)
            {
                currentStep = maxValue;
            }
            else
            {
                currentStep %= (maxValue + 1);
            }

            currentValue = 0;

            // A tick against dir clears all solved numbers, but the dial keeps its new position.
            if (inputDir != dir)
            {
                ResetLock(inputDir);
                return;
            }

            if (currentStep == combination[nSolved])
            {
                isSolved = true;
                PlayUnlockSound();
                nSolved++;

                dir *= -1;

                Debug.Log($"Unlock step: {nSolved}/{combination.Length}");

                if (nSolved == combination.Length)
                {
                    Unlock();
                }
            }

            // Once every number is solved there is no next target to measure.
            if (nSolved >= combination.Length)
                return;

            int dirToGoal = currentStep > combination[nSolved] ? -1 : 1;
            if (dirToGoal == dir)
            {
                distance = Mathf.Abs(currentStep - combination[nSolved]);
            }
            else
            {
                // Counts around the wrap. With maxValue 9, current 8, target 2 and dir 1: 8 + (-1
                // × 10) - 2 = -4, so the distance is 4 (9, 0, 1, 2).
                distance = Mathf.Abs((currentStep + (dirToGoal * (maxValue + 1))) - combination[nSolved]);
            }

            if (!isSolved)
            {
                PlayClickSound();
            }
        }
    }

    void PlayClickSound()
    {
        // Nearer targets give a lower pitch. With maxPitch 5, a distance of 4 gives 0.8, and a
        // distance of 1 is clamped up to 0.2.
        source.pitch = Mathf.Clamp(distance / maxPitch , 0.2f, 1);
        source.PlayOneShot(clickSound);
    }
    void PlayUnlockSound()
    {
        source.pitch = 1;
        source.PlayOneShot(unlockSound);
    }

    void PlayLockSound()
    {
        source.pitch = 1;
        source.PlayOneShot(lockSound);
    }

    void ResetLock(int newDir)
    {
        dir = newDir;
        nSolved = 0;
        Debug.Log("Reset lock");

        PlayLockSound();
    }

    void Unlock()
    {
        Debug.Log("Unlock!");
        isLocked = false;

        PlayerController.ChangeState(PlayerController.State.Moving);
    }
}
