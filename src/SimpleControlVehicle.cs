/*
 * Drives a wheeled 2D physics vehicle. Start applies the selected car's four upgrade slots to top
 * speed, grip, suspension, fuel, weight and air control, then attaches one WheelJoint2D per wheel.
 * Keys or outside callers set the shared horizontal value through SetForwardAxis and
 * SetBackwardAxis. FixedUpdate refreshes the ground flags first, then turns horizontal into joint
 * motor speeds and mid-air spin. Update drains fuel, smooths speed and rpm into 0–1 gauge values
 * for the HUD and engine pitch, plays impact, spin and pond sounds from GameHandler's child audio
 * sources by index, and pays coins for flips and air time. Crashes, fuel pickups and respawns
 * switch the alive flag and toggle the car's child objects by child index.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Expects a child named CenterOfMass, Rigidbody2D components on children 0 and 1, and at least as
/// many wheelDrive and rims entries as wheels. The methods below read these without checking them
/// first.
/// </summary>
public class SimpleControlVehicle : MonoBehaviour
{
    /// <summary>
    /// maxSpeed is the motor speed target for forward drive and also scales the speed gauge.
    /// acceleration is the torque limit shared by all three joint motors.
    /// </summary>
    public float maxSpeed = 600, acceleration = 100;
    /// <summary>
    /// Start copies maxSpeed into this field before the upgrade loop runs, so an Engine upgrade
    /// raises only the forward target and reverse keeps the base value.
    /// </summary>
    float reverseMaxSpeed = 50;
    /// <summary>
    /// In the air these are multiplied by 50 to give the target angular velocity. The AirControl
    /// upgrade scales frontForce and copies the result into backForce.
    /// </summary>
    public float frontForce = 3;
    public float backForce = 3;
    /// <summary>
    /// Index-aligned with each other and with the joints: wheel i gets the i-th WheelJoint2D added
    /// to this object.
    /// </summary>
    public GameObject[] wheels = new GameObject[2];
    public GameObject[] rims = new GameObject[2];
    public GameObject levelFinishedCanvas;
    public GameObject HUDCanvas;

    /// <summary>
    /// Upgrade slot i reads its level from VehiclesUpgrades[SelectedCar][i], so each slot's
    /// position matters as well as its type.
    /// </summary>
    public UpgradeType stat1;
    public UpgradeType stat2;
    public UpgradeType stat3;
    public UpgradeType stat4;

    public bool rimsCanFallOff;
    bool rimDelay = true;
    public float minPitch = 1;
    public float maxPitch = 4;
    /// <summary>
    /// Fuel drains one unit per second after the first input, so this is effectively seconds of
    /// driving. The Fuel upgrade adds two per level.
    /// </summary>
    public float maxFuel = 20;
    /// <summary>
    /// Used both for the wheel overlap checks and to decide which trigger contacts count as a
    /// crash.
    /// </summary>
    public LayerMask whatIsGround;
    /// <summary>
    /// Tells whether wheel i's joint motor drives it. Wheels that are not driven only get the
    /// braking motor when reversing.
    /// </summary>
    public bool[] wheelDrive;
    public Wheel_Options wheelOptions;
    public AudioClip engineSound;
    public PhysicsMaterial2D groundMat;

    Vector3 startPos;
    Quaternion startRot;

    public bool alive;
    /// <summary>
    /// grounded is true when any wheel touches ground, fullyGrounded only when all of them do.
    /// slowed stays true while a wheel is in a pond on stage 2.
    /// </summary>
    bool grounded, fullyGrounded, slowed;
    /// <summary>
    /// Set by forward input on the ground and cleared by the brake sound, so one brake sound plays
    /// per switch from forward to backward.
    /// </summary>
    bool movedForward = true;
    float pitchModifier;
    /// <summary>
    /// Input axis: -1 backward, 0 idle, 1 forward.
    /// </summary>
    float horizontal;
    bool onBridge;

    ParticleSystem[] dust;

    /// <summary>
    /// motor drives the rear or only drive wheel, motorFront drives wheels with index above 0 on
    /// 4x4 cars, and motorZero has zero speed and is used to brake non-driven wheels.
    /// </summary>
    JointMotor2D motor;
    JointMotor2D motorFront;
    JointMotor2D motorZero;
    bool areRimsOff;

    float fuel;

    /// <summary>
    /// True when the spin sound is not playing and may be started. It is set to false while the
    /// sound plays.
    /// </summary>
    bool spin = true;

    Color stageColor;

    bool useMotor;

    /// <summary>
    /// speedFloat, rpmFloat and rpmMeterFloat are smoothed values in the 0–1 range that feed the
    /// HUD gauges and the engine pitch.
    /// </summary>
    float rpmFloat;
    float speedFloat;
    float rpmMeterFloat;
    bool forwardHolding;
    bool backwardHolding;


    //rotation
    float previousAngle;
    /// <summary>
    /// Signed rotation gathered since the last ground contact. Clockwise turns add to it and
    /// counterclockwise turns subtract from it.
    /// </summary>
    float rotatedAngle;

    //Air time bonuses
    bool airTimeEnabled;
    float airTime;
    /// <summary>
    /// Counter for the air-time payout ladder. It starts at 4 and is reset to 4 on every ground
    /// contact.
    /// </summary>
    int airTimeBonus = 4;
    public int totalAirTimeBonuses = 0;
    public int totalAirTimeBonuseCoins = 0;

    public int totalFrontFlips = 0;
    public int totalFrontFlipCoins = 0;
    public int totalBackFlips = 0;
    public int totalBackFlipCoins = 0;


    /// <summary>
    /// engineDyingModifier multiplies the engine pitch and falls from 1 to 0 once the engine dies.
    /// engineDyingSpeed sets how fast it falls: 1 when out of fuel, 9 after a crash.
    /// </summary>
    float engineDyingModifier = 1;
    float engineDyingSpeed = 1;



    bool motorDisabled;
    bool droppedFirstTime;
    bool is4x4;
    /// <summary>
    /// Fraction of the rear motor speed given to the other driven wheels on a 4x4 car.
    /// </summary>
    float mul4x4;

    int airBonusAmount;

    /// <summary>
    /// Counts fuel pickups that actually refilled the tank. It is sent with the analytics event.
    /// </summary>
    int fuelOrder;
    public int fuelInLevel;

    Rigidbody2D rigidBody;
    Rigidbody2D rigidBodyRight;
    Rigidbody2D rigidBodyLeft;
    AudioSource audioSource;


    public GameObject armObject;

    /// <summary>
    /// Velocities of children 0 and 1 from the previous frame, used to find the size of a sudden
    /// impact.
    /// </summary>
    Vector2 prevVelRight = Vector2.zero;
    Vector2 prevVelLeft = Vector2.zero;
    bool crashed;
    bool ranOutOfFuel;



    Color levelDirtColor = Color.white;

    ParticleSystem[] dirts;


    /// <summary>
    /// Fuel does not drain until the first axis input arrives.
    /// </summary>
    bool firstInput;

    /// <summary>
    /// Makes sure a Rigidbody2D and an AudioSource exist before Start reads them, and puts the
    /// engine clip on the AudioSource.
    /// </summary>
    void Awake ()
    {
        if (!GetComponent<Rigidbody2D>())
        {
            gameObject.AddComponent<Rigidbody2D>();
        }
        rigidBody = GetComponent<Rigidbody2D>();

        if (!GetComponent<AudioSource>())
        {
            gameObject.AddComponent<AudioSource>();
        }
        GetComponent<AudioSource>().clip = engineSound;
        audioSource = GetComponent<AudioSource>();




        engineDyingModifier = 1;
        engineDyingSpeed = 1;
        ranOutOfFuel = false;
    }


    // Use this for initialization
    void Start ()
    {
        firstInput = false;
        // dirts and dust both collect every ParticleSystem under the car, so the emission gating
        // in Update and the colour tint in IsGrounded affect the same set of systems.
        dirts = transform.GetComponentsInChildren<ParticleSystem>();


        motor = new JointMotor2D();
        motorFront = new JointMotor2D();
        motorZero = new JointMotor2D();
        dust = transform.GetComponentsInChildren<ParticleSystem>();


        // Throws if no child named CenterOfMass exists. The Chasis upgrade below moves this point
        // further down.
        rigidBody.centerOfMass = transform.FindChild("CenterOfMass").transform.localPosition;


        alive = true;

        startPos = transform.position;
        startRot = transform.rotation;

        // Runs before the upgrade loop, so reverse uses the base maxSpeed.
        reverseMaxSpeed = maxSpeed;

        if (rimsCanFallOff)
        {
            StartCoroutine(RemoveRimDelay());
        }



        // Stage colour is indexed by the selected stage. It tints the body here and the crash
        // sprite later.
        stageColor = GameHandler._instance.segmentColors[DataManager.player.SelectedStage];

        ChangeSpriteHue(stageColor);

        // Stage 3 gets a bouncier ground material and gravity with a sideways pull.
        // Physics2D.gravity is global, so the change affects every body in the scene.
        if (DataManager.player.SelectedStage != 3)
        {
            groundMat.bounciness = 0.05f;
            groundMat.friction = 0.59f;

            Physics2D.gravity = new Vector2(0, -9.81f);
        }
        else if (DataManager.player.SelectedStage == 3) 
        {
            groundMat.bounciness = 0.15f;
            groundMat.friction = 0.6f;

            Physics2D.gravity = new Vector2(0.5f, -2.5f);
        }

        // Slot i's type decides which formula below uses level VehiclesUpgrades[car][i].
        int[] upgrades = new int[]
        {
            (int)stat1,
            (int)stat2,
            (int)stat3,
            (int)stat4
        };

        // All motors share the same torque limit. motorZero stays at speed 0 so that it acts as a
        // brake.
        motor.maxMotorTorque = acceleration;
        motorFront.maxMotorTorque = acceleration;
        motorZero.maxMotorTorque = acceleration;
        motorZero.motorSpeed = 0;

        for (int i = 0; i < 4; i++)
        {
            switch (upgrades[i])
            {
                case (int)UpgradeType.Tracks:
                    if (DataManager.player.SelectedStage != 3)
                    {
                        // The Tracks upgrade replaces the stage defaults set above. Example at
                        // level 2 off stage 3: bounciness 0.05−0.08 clamps to 0, and friction
                        // becomes 0.59+0.06 = 0.65.
                        groundMat.bounciness = Mathf.Clamp01((0.05f - (0.04f * DataManager.player.VehiclesUpgrades[DataManager.player.SelectedCar][i])));
                        groundMat.friction = Mathf.Clamp01((0.59f + (0.03f * DataManager.player.VehiclesUpgrades[DataManager.player.SelectedCar][i])));
                    }
                    else
                    {
                        groundMat.bounciness = Mathf.Clamp01((0.15f - (0.04f * DataManager.player.VehiclesUpgrades[DataManager.player.SelectedCar][i])));
                        groundMat.friction = Mathf.Clamp01((0.6f + (0.03f * DataManager.player.VehiclesUpgrades[DataManager.player.SelectedCar][i])));
                    }
                    break;
                case (int)UpgradeType.AirControl:
                    // Log-based scaling that stays close to 1 at level 0 (0.44+0.4·ln4 ≈ 0.994).
                    // At level 5 the factor is 0.44+0.4·ln9 ≈ 1.32, so frontForce 3 becomes about
                    // 3.96.
                    frontForce *= ((0.44f) + (0.4f * Mathf.Log(4 + DataManager.player.VehiclesUpgrades[DataManager.player.SelectedCar][i])));
                    backForce = frontForce;
                    break;
                case (int)UpgradeType.Engine:
                    // Same curve as air control. At level 5, maxSpeed 600 becomes about 791.
                    maxSpeed *= ((0.44f) + (0.4f * Mathf.Log(4 + DataManager.player.VehiclesUpgrades[DataManager.player.SelectedCar][i])));
                    break;
                case (int)UpgradeType.Suspensions:
                    // Lowers the joint spring frequency as the level rises. The factor is 0.66+1/3
                    // ≈ 0.99 at level 0 and 0.66+1/6 ≈ 0.83 at level 3.
                    wheelOptions.frequency *= (0.66f + (1f / (DataManager.player.VehiclesUpgrades[DataManager.player.SelectedCar][i] + 3)));
                    break;
                case (int)UpgradeType.Fuel:
                    // Example: level 5 turns maxFuel 20 into 30.
                    maxFuel += (DataManager.player.VehiclesUpgrades[DataManager.player.SelectedCar][i] * 2);
                    break;
                case (int)UpgradeType.Chasis:
                    // Each level moves the centre of mass 0.15 units down from the CenterOfMass
                    // child.
                    rigidBody.centerOfMass = rigidBody.centerOfMass + (Vector2.down * 0.15f) * DataManager.player.VehiclesUpgrades[DataManager.player.SelectedCar][i];
                    break;
                case (int)UpgradeType.Downforce:
                    // This curve gives more than 1 even at level 0: 0.44+0.65·ln4 ≈ 1.34, and at
                    // level 2 about 1.60.
                    rigidBody.gravityScale *= (0.44f) + (0.65f * (Mathf.Log(4 + DataManager.player.VehiclesUpgrades[DataManager.player.SelectedCar][i])));
                    break;
                case (int)UpgradeType.FourByFour:
                    is4x4 = true;
                    // Example: level 0 gives 0.33, level 6 gives about 0.64 and level 13 gives
                    // 1.0.
                    mul4x4 = ((DataManager.player.VehiclesUpgrades[DataManager.player.SelectedCar][i] / 13f)*0.67f+0.33f);
                    break;
            }
        }

        



        // Filled only after the Fuel upgrade has changed maxFuel.
        fuel = maxFuel;

        for (int i = 0; i < wheels.Length; i++)
        {
            // Any null wheel, or a wheel without a CircleCollider2D, empties the wheel list and
            // returns at once. This skips the remaining joints and the start of engine audio.
            if (wheels[i] == null)
            {
                this.wheels = new GameObject[0];
                return;
            }
            if (wheels[i].GetComponent<CircleCollider2D>() == null)
            {
                this.wheels = new GameObject[0];
                return;
            }

            // Every wheel shares the same ground material, so the Tracks values above apply to all
            // wheels.
            wheels[i].GetComponent<CircleCollider2D>().sharedMaterial = groundMat;
            addWheelJoint2D(i);
        }

        // The engine loop starts here and keeps playing. UpdateEngineSound then only changes its
        // pitch.
        audioSource.loop = true;
        audioSource.Play();
        engineDyingModifier = 1;
        engineDyingSpeed = 1;
        ranOutOfFuel = false;
    }

    /// <summary>
    /// Fires the Celebrate trigger on the Animator attached to armObject.
    /// </summary>
    public void CelebrateAnimation()
    {
        armObject.GetComponent<Animator>().SetTrigger("Celebrate");
    }


    /// <summary>
    /// ranOutOfFuel is set before the wait so Update does not start a second copy. For the next
    /// delay seconds, a fuel pickup can cancel the coroutine through StopDelayFuelCoroutine.
    /// </summary>
    IEnumerator DelayFuel(float delay)
    {
        ranOutOfFuel = true;
        yield return new WaitForSeconds(delay);
        engineDyingSpeed = 1;
        // Started by name so that ResetFuel can stop the whole chain with StopCoroutine using the
        // same name.
        StartCoroutine("EngineDyingModifierUpdate");

        

        // If the pond loop (child 18) is playing, this plays the pond exit sound (child 17) and
        // stops the loop 0.2 s later.
        if (GameHandler._instance.audioSources.transform.GetChild(18).GetComponent<AudioSource>().isPlaying)
        {
            GameHandler._instance.audioSources.transform.GetChild(17).GetComponent<AudioSource>().Play();
            StartCoroutine(StopPondLoop(0.2f));
        }

        if (GameHandler._instance.audioSources.transform.GetChild(15).GetComponent<AudioSource>().isPlaying)
        {
            GameHandler._instance.audioSources.transform.GetChild(15).GetComponent<AudioSource>().Stop();
        }
        


        // Fuel is checked again after the wait, so a pickup made during the delay skips the
        // game-over path.
        if (fuel <= 0)
        {
            horizontal = 0;
            alive = false;
            GameHandler._instance.fuelAlert.SetActive(false);
            GameHandler._instance.levelCrashedMenu(1);

            GameHandler.fuelGone = true;
        }
    } 

    /// <summary>
    /// Handles per-frame effects, audio, fuel drain, gauges, keyboard input, flip detection and
    /// air-time coins. Physics driving happens in FixedUpdate.
    /// </summary>
    void Update()
    {
        foreach (ParticleSystem par in dust)
        {
            // Dust only shows while the wheels spin in place: fully grounded, forward held, rpm
            // above 0.25 and speed below 0.6.
            if (motorDisabled || !alive || !fullyGrounded || horizontal <= 0.5f || rpmFloat <= 0.25f || speedFloat >= 0.6f)
                par.enableEmission = false;
            else
                par.enableEmission = true;
        }

        // && binds tighter than ||, so leaving the ground, releasing forward or low rpm always
        // marks the spin sound as stopped. The speed test counts only while the sound is playing.
        // StopSpinSound is called only when it was playing.
        if (!fullyGrounded || horizontal < 0.5f || rpmFloat < 0.25f || speedFloat > 0.6f && spin == false)
        {
            if(spin == false)
            {
                GameHandler._instance.StopSpinSound();
            }
            spin = true;
        }
        // Mirrors the dust condition, and the spin flag keeps PlaySpinSound from repeating every
        // frame.
        if (!motorDisabled && alive && fullyGrounded && horizontal > 0.5f && rpmFloat > 0.25f && speedFloat < 0.6f && spin == true)
        {
            if (spin == true)
            {
                GameHandler._instance.PlaySpinSound();
            }
            spin = false;
        }

        // Pitch is updated every frame, even after death, so the dying modifier can lower it
        // toward zero.
        UpdateEngineSound();

        if (alive)
        {
            Vector2 rightVelocity = rigidBodyRight.velocity;
            Vector2 leftVelocity = rigidBodyLeft.velocity;

            // Only the wheel whose velocity changed more between frames can trigger a sound. Ties
            // go to child 0.
            if ((prevVelRight - rightVelocity).magnitude >= (prevVelLeft - leftVelocity).magnitude)
            {
                // Thresholds pick a heavier clip for larger jolts. Example: if a wheel goes from
                // (10,0) to (0,−5), the change is about 11.2, above 7 but not above 13.5, so child
                // 22 plays.
                if ((prevVelRight - rightVelocity).magnitude > 20)
                {
                    GameHandler._instance.audioSources.transform.GetChild(24).GetComponent<AudioSource>().Play();
                    prevVelRight = rightVelocity;
                }                    
                else if ((prevVelRight - rightVelocity).magnitude > 13.5)
                {
                    GameHandler._instance.audioSources.transform.GetChild(23).GetComponent<AudioSource>().Play();
                    prevVelRight = rightVelocity;
                }                   
                else if ((prevVelRight - rightVelocity).magnitude > 7)
                {
                    GameHandler._instance.audioSources.transform.GetChild(22).GetComponent<AudioSource>().Play();
                    prevVelRight = rightVelocity;
                }                    
                prevVelRight = rightVelocity;
            }

            // Strictly greater, so a tie does not play a second clip.
            if ((prevVelLeft - leftVelocity).magnitude > (prevVelRight - rightVelocity).magnitude)
            {
                if ((prevVelLeft - leftVelocity).magnitude > 20)
                {
                    GameHandler._instance.audioSources.transform.GetChild(24).GetComponent<AudioSource>().Play();
                    prevVelLeft = leftVelocity;
                }
                else if ((prevVelLeft - leftVelocity).magnitude > 13.5)
                {
                    GameHandler._instance.audioSources.transform.GetChild(23).GetComponent<AudioSource>().Play();
                    prevVelLeft = leftVelocity;
                }
                else if ((prevVelLeft - leftVelocity).magnitude > 7)
                {
                    GameHandler._instance.audioSources.transform.GetChild(22).GetComponent<AudioSource>().Play();
                    prevVelLeft = leftVelocity;
                }
                prevVelLeft = leftVelocity;
            }
            // Both previous velocities are refreshed every frame, so each comparison covers
            // exactly one frame.
            prevVelRight = rightVelocity;
            prevVelLeft = leftVelocity;




            // Drain is one unit per second of play time, starting only after the first input.
            if (fuel > 0)
            {
                if (firstInput)
                {
                    fuel -= Time.deltaTime * 1;
                    if (fuel < 0)
                    {
                        fuel = 0;
                    }
                }
                
            }
            else
            {
                fuel = 0;
                // The flag stops Update from starting DelayFuel again each frame during the
                // 2-second grace period.
                if (!ranOutOfFuel)
                {
                    StartCoroutine("DelayFuel", 2f);
                }
            }

            // The target is |v|/maxSpeed·60, clamped to 1. With maxSpeed 600, a speed of 5 units/s
            // targets 0.5 and 10 units/s reads full. The value moves 3·deltaTime of the way each
            // frame.
            speedFloat = Mathf.Lerp(speedFloat, Mathf.Clamp01(rigidBody.velocity.magnitude / maxSpeed * 60), Mathf.Clamp01(3 * Time.deltaTime));

            // While input is held, rpm rises toward 0.9+0.1·(1−speed): 1.0 from standstill and 0.9
            // at full speed. It rises more slowly as speed grows (rate 1.2−speed). With no input
            // it falls toward 0 at rate 5.
            rpmFloat = horizontal != 0 ? Mathf.Lerp(rpmFloat, 0.9f + 0.1f * (1 - speedFloat), Mathf.Clamp01(Time.deltaTime * (1.2f - speedFloat))) : Mathf.Lerp(rpmFloat, 0, Mathf.Clamp01(Time.deltaTime * 5));

            // Piecewise meter mapping. Example: rpm 0.4 gives 0.8, but rpm 0.5 gives 0.1+0.15·1.5
            // = 0.325, rpm 0.85 gives 0.7 and rpm 1.0 gives 1.0. So the needle drops sharply at
            // 0.5 and then climbs again.
            rpmMeterFloat = Mathf.Lerp(rpmMeterFloat, Mathf.Clamp01(rpmFloat < 0.5f ? rpmFloat * 2 : (rpmFloat < 0.85f ? 0.1f + (rpmFloat - 0.35f) * 1.5f : 0.7f + (rpmFloat - 0.85f) * 2)), Mathf.Clamp01(Time.deltaTime * 5));

            GameHandler._instance.setFuel(fuel / maxFuel);
            GameHandler._instance.setRPM(rpmMeterFloat);
            GameHandler._instance.setSpeed(speedFloat);

            // Keyboard A and D go through the same axis setters as any other caller, including
            // their press and release logic.
            if (Input.GetKeyDown(KeyCode.A))
                SetBackwardAxis(-1);
            if (Input.GetKeyUp(KeyCode.A))
                SetBackwardAxis(0);

            if (Input.GetKeyDown(KeyCode.D))
                SetForwardAxis(1);
            if (Input.GetKeyUp(KeyCode.D))
                SetForwardAxis(0);
        }
        else
        {
            horizontal = 0;
        }


        // DeltaAngle wraps across 0/360. Example: z going from 350 to 10 adds DeltaAngle(10,350) =
        // −20, so counterclockwise turns count negative.
        rotatedAngle += Mathf.DeltaAngle(transform.rotation.eulerAngles.z, previousAngle);
        previousAngle = transform.rotation.eulerAngles.z;

        // A flip pays at 300 degrees instead of 360. The excess is kept, so a long spin can pay
        // again after another 300 degrees.
        if (rotatedAngle >= 300)
        {
            GameHandler._instance.AddCoin(350);
            
            GameHandler._instance.showLevelNotificationFrontFlip();
            
            rotatedAngle -= 300;
            totalFrontFlips++;
            totalFrontFlipCoins += 350;
        }
        else if (rotatedAngle <= -300)
        {
            GameHandler._instance.AddCoin(350);
            rotatedAngle += 300;
            
            GameHandler._instance.showLevelNotificationBackFlip();

            totalBackFlips++;
            totalBackFlipCoins += 350;
        }

        // airTimeEnabled turns on at the first ground contact. After that, airTime keeps growing
        // until any contact resets it.
        if (airTimeEnabled && alive)
        {
            airTime += Time.deltaTime * 1.1f;
            // Pays once for each quarter unit of airTime past 1.0, and airTime grows 1.1 per
            // second. Example: above 1.0 the counter becomes 5 and pays 75. From 6 to 12 (airTime
            // up to 2.75) each step pays 100. From 13 on (past 3.0) each step pays 250.
            if (airTime * 4 > airTimeBonus) //Shows air time notification in level
            {
                airTimeBonus++;
                totalAirTimeBonuses++;
                if (airTimeBonus <= 2)
                {
                    GameHandler._instance.AddCoin(50);
                    airBonusAmount += 50;
                    totalAirTimeBonuseCoins += 50;

                    GameHandler._instance.showLevelNotificationAirTime(50);
                }
                else if (airTimeBonus > 2 && airTimeBonus <= 5)
                {
                    GameHandler._instance.AddCoin(75);
                    airBonusAmount += 75;
                    totalAirTimeBonuseCoins += 75;

                    GameHandler._instance.showLevelNotificationAirTime(75);
                }
                else if (airTimeBonus > 5 && airTimeBonus <= 12)
                {
                    GameHandler._instance.AddCoin(100);
                    airBonusAmount += 100;
                    totalAirTimeBonuseCoins += 100;

                    GameHandler._instance.showLevelNotificationAirTime(100);
                }
                else if (airTimeBonus > 12 && airTimeBonus <= 12)
                {
                    GameHandler._instance.AddCoin(150);
                    airBonusAmount += 150;
                    totalAirTimeBonuseCoins += 150;

                    GameHandler._instance.showLevelNotificationAirTime(150);
                }
                else
                {
                    GameHandler._instance.AddCoin(250);
                    airBonusAmount += 250;
                    totalAirTimeBonuseCoins += 250;

                    GameHandler._instance.showLevelNotificationAirTime(250);
                }
            }
        }


        // The engine loop is silenced while the game is paused, without being stopped.
        if (GameHandler._instance.Pause)
            audioSource.volume = 0;
        else
            audioSource.volume = 1;



        // Plays the landing sound once, when the first CircleCollider2D under the root touches any
        // layer.
        if (!droppedFirstTime && transform.root.GetComponentInChildren<CircleCollider2D>().IsTouchingLayers())
        {
            droppedFirstTime = true;
            GameHandler._instance.PlayDropSound();
        }
    }

    /// <summary>
    /// IsGrounded runs first so that driving and air rotation in the same step use fresh ground
    /// flags.
    /// </summary>
    void FixedUpdate ()
    {
        IsGrounded();
        AccelerateVehicle();
        RotateVehicle();
    }

    /// <summary>
    /// Adds one WheelJoint2D on the body per call. AccelerateVehicle looks up joint i by position
    /// in GetComponents, so joints must be added in wheel order.
    /// </summary>
    public void addWheelJoint2D(int wheelPosition)
    {
        WheelJoint2D joint = gameObject.AddComponent<WheelJoint2D>();

        if (!wheels[wheelPosition].GetComponent<Rigidbody2D>())
            wheels[wheelPosition].AddComponent<Rigidbody2D>();

        joint.connectedBody = wheels[wheelPosition].GetComponent<Rigidbody2D>();

        JointSuspension2D suspension = new JointSuspension2D();
        // A 90-degree suspension angle makes the spring travel along the body's local vertical
        // axis.
        suspension.angle = 90;
        suspension.dampingRatio = wheelOptions.dampingRatio;
        suspension.frequency = wheelOptions.frequency;
        joint.suspension = suspension;
        // The anchor is the wheel's local position, so the joint holds the wheel where the prefab
        // places it.
        joint.anchor = wheels[wheelPosition].transform.localPosition;

        wheels[wheelPosition].GetComponent<Rigidbody2D>().mass = wheelOptions.mass;
        wheels[wheelPosition].GetComponent<Rigidbody2D>().gravityScale = wheelOptions.gravityScale;

        // Needs wheelDrive to have an entry at this index, otherwise an exception is thrown.
        joint.useMotor = wheelDrive[wheelPosition];

        // Reassigned on every call. Update assumes children 0 and 1 carry Rigidbody2D components.
        rigidBodyRight = transform.GetChild(0).GetComponent<Rigidbody2D>();
        rigidBodyLeft = transform.GetChild(1).GetComponent<Rigidbody2D>();
    }


    /// <summary>
    /// Engine pitch follows the rpm meter and is scaled by the dying modifier. The pond sounds
    /// follow speed.
    /// </summary>
    public void UpdateEngineSound()
    {
        pitchModifier = maxPitch - minPitch;
        // Example with minPitch 1, maxPitch 4 and meter 0.5: (1+0.5·3)·1 = 2.5. As the dying
        // modifier falls to 0, the pitch reaches 0.
        audioSource.pitch = (minPitch + rpmMeterFloat * pitchModifier) * engineDyingModifier;

        // Children 16–18 are the pond sounds started in IsGrounded. Multiplying by timeScale mutes
        // them when time is stopped.
        if (GameHandler._instance.audioSources.transform.GetChild(16).GetComponent<AudioSource>().isPlaying)
        {
            GameHandler._instance.audioSources.transform.GetChild(16).GetComponent<AudioSource>().volume = speedFloat * Time.timeScale;
        }
        if (GameHandler._instance.audioSources.transform.GetChild(17).GetComponent<AudioSource>().isPlaying)
        {
            GameHandler._instance.audioSources.transform.GetChild(17).GetComponent<AudioSource>().volume = speedFloat * Time.timeScale;
        }
        if (GameHandler._instance.audioSources.transform.GetChild(18).GetComponent<AudioSource>().isPlaying)
        {
            GameHandler._instance.audioSources.transform.GetChild(18).GetComponent<AudioSource>().volume = speedFloat * Time.timeScale;
        }
    }

    /// <summary>
    /// Recomputes grounded, fullyGrounded and the pond state from overlap circles around each
    /// wheel. Any wheel contact also counts as landing for flips and air time.
    /// </summary>
    public void IsGrounded()
    {
        fullyGrounded = true;
        grounded = false;

        bool wasSlowed = false;

        for (int i = 0; i < wheels.Length; i++)
        {
            motorDisabled = false;
            Collider2D colliderObject;
            // The radius is 5% larger than the wheel collider, scaled by localScale.x, so a wheel
            // resting on the ground still registers.
            if ((colliderObject = Physics2D.OverlapCircle(wheels[i].transform.position, wheels[i].GetComponent<CircleCollider2D>().radius * wheels[i].transform.localScale.x * 1.05f, whatIsGround)))
            {
				airTimeEnabled = true;
				grounded = true;


				// When the car lands after at least 180 degrees of rotation, a flip is paid, with
				// the direction taken from the sign. The reset below then keeps the same rotation
				// from paying twice.
				if (Mathf.Abs(rotatedAngle) >= 180 && alive)
                {
                    if (rotatedAngle > 0)
                    {
                        GameHandler._instance.AddCoin(350);
                        
                        GameHandler._instance.showLevelNotificationFrontFlip();

                        totalFrontFlips++;
                        totalFrontFlipCoins += 350;
                    }
                    else
                    {
                        GameHandler._instance.AddCoin(350);
                        
                        GameHandler._instance.showLevelNotificationBackFlip();

                        totalBackFlips++;
                        totalBackFlipCoins += 350;
                    }
                    
                }
                    

                // The rotation, air-time and payout counters reset for each grounded wheel on each
                // physics step.
                rotatedAngle = 0;
				airTime = 0;
				airTimeBonus = 4;

                // Ponds slow the car only on stage 2. They are identified by the Pond tag on the
                // collider the wheel overlaps.
                if (DataManager.player.SelectedStage == 2 && colliderObject.tag == "Pond")
                {
                    wasSlowed = true;
                }
                airBonusAmount = 0;
            }
            else
            {
                fullyGrounded = false;
            }
        }

        // On entering a pond, the splash (child 16) and the pond loop (child 18, only while alive)
        // start once. The flag keeps them from restarting every step.
        if (wasSlowed)
        {
            if (!slowed)
            {
                if (!GameHandler._instance.audioSources.transform.GetChild(16).GetComponent<AudioSource>().isPlaying)
                {
                    GameHandler._instance.audioSources.transform.GetChild(16).GetComponent<AudioSource>().Play();
                }

                if (!GameHandler._instance.audioSources.transform.GetChild(18).GetComponent<AudioSource>().isPlaying && alive)
                {
                    GameHandler._instance.audioSources.transform.GetChild(18).GetComponent<AudioSource>().PlayDelayed(0.1f);
                }
            }
            slowed = true;

            // While in water, dirt particles use a pale blue colour instead of the stage's dirt
            // colour.
            foreach (ParticleSystem par in dirts)
            {
                par.startColor = new Color(0.9f, 0.95f, 1);
            }
        }
        else
        {
            // On leaving a pond, the exit sound (child 17) plays and the loop stops 0.3 s later.
            if (slowed)
            {
                if (!GameHandler._instance.audioSources.transform.GetChild(17).GetComponent<AudioSource>().isPlaying)
                {
                    GameHandler._instance.audioSources.transform.GetChild(17).GetComponent<AudioSource>().Play();
                }

                StartCoroutine(StopPondLoop(0.3f));
            }
            slowed = false;

            foreach (ParticleSystem par in dirts)
            {
                par.startColor = GameHandler._instance.dirtColors[DataManager.player.SelectedStage];
            }
        }
    }

    /// <summary>
    /// Any collision of the body counts as landing, such as a roof touching the ground. Collision
    /// callbacks run after the physics step, so this grounded value holds until the next IsGrounded
    /// call clears it, and Update and the axis setters can see it in the meantime.
    /// </summary>
    void OnCollisionStay2D(Collision2D coll)
    {  
		airTimeEnabled = true;
		grounded = true;


		if (Mathf.Abs(rotatedAngle) >= 180 && alive)
        {
            if (rotatedAngle > 0)
            {
                GameHandler._instance.AddCoin(350);
                GameHandler._instance.showLevelNotificationFrontFlip();

                totalFrontFlips++;
                totalFrontFlipCoins += 350;
            }
            else
            {
                GameHandler._instance.AddCoin(350);
                GameHandler._instance.showLevelNotificationBackFlip();

                totalBackFlips++;
                totalBackFlipCoins += 350;
            }
        }
			

        rotatedAngle = 0;
		airTime = 0;
		airTimeBonus = 4;
        airBonusAmount = 0;
	}

    /// <summary>
    /// Handles a fuel pickup. Nothing happens, including the analytics event and the counter,
    /// unless fuel is below 95% of max. Example: with maxFuel 20, a pickup at 19.5 is ignored.
    /// </summary>
    public void ResetFuel()
    {
        if (fuel < maxFuel * 0.95f)
        {
            string[] upgradeNames = new string[]
            {
                "current_engine_level",
                "current_suspension_level",
                "current_tracks_level",
                "current_fuel_level",
                "current_air_control_level",
                "current_downforce_level",
                "current_four_by_four_level",
                "current_chasis_level"

            };

            // Turns each slot's upgrade type into an analytics key. The four slots must be among
            // the eight listed types and must all differ, because Dictionary.Add throws on a null
            // or repeated key.
            string[] upgrades = new string[4];
            for (int i = 0; i < 4; i++)
            {
                UpgradeType[] upgradesList = new UpgradeType[] { stat1, stat2, stat3, stat4 };

                switch (upgradesList[i])
                {
                    case (UpgradeType.Engine):
                        upgrades[i] = upgradeNames[0];
                        break;
                    case (UpgradeType.Suspensions):
                        upgrades[i] = upgradeNames[1];
                        break;
                    case (UpgradeType.Tracks):
                        upgrades[i] = upgradeNames[2];
                        break;
                    case (UpgradeType.Fuel):
                        upgrades[i] = upgradeNames[3];
                        break;
                    case (UpgradeType.AirControl):
                        upgrades[i] = upgradeNames[4];
                        break;
                    case (UpgradeType.Downforce):
                        upgrades[i] = upgradeNames[5];
                        break;
                    case (UpgradeType.FourByFour):
                        upgrades[i] = upgradeNames[6];
                        break;
                    case (UpgradeType.Chasis):
                        upgrades[i] = upgradeNames[7];
                        break;
                }
            }

            string event_name = "fuel_collected";

            Dictionary<string, object> event_params = new Dictionary<string, object>();

            event_params.Add("car_selected", DataManager._instance.vehicleTitle[DataManager.player.SelectedCar]);
            event_params.Add("stage_name", DataManager._instance.stageTitle[DataManager.player.SelectedStage]);
            event_params.Add(upgrades[0], DataManager.player.VehiclesUpgrades[DataManager.player.SelectedCar][0]);
            event_params.Add(upgrades[1], DataManager.player.VehiclesUpgrades[DataManager.player.SelectedCar][1]);
            event_params.Add(upgrades[2], DataManager.player.VehiclesUpgrades[DataManager.player.SelectedCar][2]);
            event_params.Add(upgrades[3], DataManager.player.VehiclesUpgrades[DataManager.player.SelectedCar][3]);
            // Example: 4.5 fuel of 20 reports 22 percent. fuel_distance is floor(x/2), so x = 123
            // reports 61.
            event_params.Add("fuel_remaining", Mathf.FloorToInt(fuel / maxFuel * 100));
            event_params.Add("fuel_counter_player", fuelOrder);
            event_params.Add("fuel_counter_in_level", fuelInLevel);
            event_params.Add("fuel_distance", Mathf.FloorToInt(transform.position.x / 2));
            event_params.Add("car_direction", rigidBody.velocity.x > 0 ? "forward" : "backward");
            event_params.Add("current_coins", DataManager.player.Gold);
            event_params.Add("race_index", DataManager.player.RaceIndex);
            event_params.Add("app_version", DataManager._instance.AppVersion);


            GameHandler.LogEvent(event_name, event_params);


            // Picking up fuel with an empty tank, during the grace period or after the fuel
            // game-over, shows a notification and pays 500 coins.
            if (fuel <= 0)
            {
                GameHandler._instance.showLevelNotificationLastResort();
                GameHandler._instance.AddCoin(500);
                engineDyingModifier = 1;
            }

            // Refuelling also revives the car and cancels both the dying-pitch chain and the
            // pending DelayFuel, so the engine sound recovers.
            alive = true;
            fuel = maxFuel;
            engineDyingModifier = 1;
            StopCoroutine("EngineDyingModifierUpdate");
            StopDelayFuelCoroutine();
            ranOutOfFuel = false;
            GameHandler._instance.PlayFuelSound();

            // Counted only when a refill actually happened.
            fuelOrder++;
        }
    }


    /// <summary>
    /// Sets each joint motor from horizontal and the ground flags. Forward input targets −maxSpeed,
    /// so a negative joint speed is the forward direction in this setup.
    /// </summary>
    public void AccelerateVehicle()
    {
        if (alive)
        {
            useMotor = false;

            if (!motorDisabled)
            {
                if (horizontal > 0 && grounded)
                {
                    // Any positive (reverse) speed snaps to 0 first, then moves toward −maxSpeed
                    // by fixedDeltaTime each step. Example with step 0.02 and maxSpeed 600: 0 →
                    // −12 → about −23.8.
                    motor.motorSpeed = Mathf.Lerp(Mathf.Min(motor.motorSpeed, 0), -maxSpeed, Mathf.Clamp01(Time.fixedDeltaTime * 1));

                    if (is4x4)
                    {
                        // On a 4x4 car, the other driven wheels get a scaled copy of the main
                        // speed. Example: mul4x4 0.64 with motor −300 gives −192.
                        motorFront.motorSpeed = motor.motorSpeed * mul4x4;
                    }
                    useMotor = true;
                }
                else if (horizontal < 0 && grounded)
                {
                    // Reverse has no snap to zero: it lerps from the current speed toward
                    // reverseMaxSpeed.
                    motor.motorSpeed = Mathf.Lerp(motor.motorSpeed, reverseMaxSpeed, Mathf.Clamp01(Time.fixedDeltaTime * 1));

                    if (is4x4)
                    {
                        motorFront.motorSpeed = motor.motorSpeed * mul4x4;
                    }
                    useMotor = true;
                }
                else
                    useMotor = false;
            }
            

            for (int i = 0; i < wheels.Length; i++)
            {
                // A driven wheel gets the motor only while it turns slower than the target in the
                // input direction. Otherwise its motor is switched off and it rolls freely rather
                // than being held back to the target.
                if (wheelDrive[i])
                {
                    if (useMotor || horizontal < 0)
                    {
                        if (is4x4 && i > 0)
                        {
                            // For wheel index above 0 on a 4x4 car, this compares against the
                            // scaled front motor instead of the main motor.
                            if (horizontal > 0 && GetComponents<WheelJoint2D>()[i].jointSpeed > motorFront.motorSpeed)
                            {
                                GetComponents<WheelJoint2D>()[i].motor = motorFront;
                                GetComponents<WheelJoint2D>()[i].useMotor = useMotor;
                            }
                            else if (horizontal < 0 && GetComponents<WheelJoint2D>()[i].jointSpeed < motorFront.motorSpeed)
                            {
                                GetComponents<WheelJoint2D>()[i].motor = motorFront;
                                GetComponents<WheelJoint2D>()[i].useMotor = useMotor;
                            }
                            else
                                GetComponents<WheelJoint2D>()[i].useMotor = false;
                        }
                        else
                        {
                            if (horizontal > 0 && GetComponents<WheelJoint2D>()[i].jointSpeed > motor.motorSpeed)
                            {
                                GetComponents<WheelJoint2D>()[i].motor = motor;
                                GetComponents<WheelJoint2D>()[i].useMotor = useMotor;
                            }
                            else if (horizontal < 0 && GetComponents<WheelJoint2D>()[i].jointSpeed < motor.motorSpeed)
                            {
                                GetComponents<WheelJoint2D>()[i].motor = motor;
                                GetComponents<WheelJoint2D>()[i].useMotor = useMotor;
                            }
                            else
                                GetComponents<WheelJoint2D>()[i].useMotor = false;
                        }
                    }
                    else
                    {
                        
                        GetComponents<WheelJoint2D>()[i].useMotor = false;
                    }

                        
                }
                else
                {
                    // When reversing, a non-driven wheel that still turns forward (negative speed)
                    // gets the zero-speed motor. Its torque limit brakes the wheel until it stops.
                    if (horizontal < 0)
                    {
                        if (GetComponents<WheelJoint2D>()[i].jointSpeed < 0)
                        {
                            GetComponents<WheelJoint2D>()[i].motor = motorZero;
                            GetComponents<WheelJoint2D>()[i].useMotor = true;
                        }
                        else
                            GetComponents<WheelJoint2D>()[i].useMotor = false;
                    }
                    else  
                        GetComponents<WheelJoint2D>()[i].useMotor = false;
                }

                    
            }
            // In a pond, speeds above 6 are scaled by 1−4·fixedDeltaTime each step. That is 0.92
            // per step at the default 0.02 step.
            if (slowed)
            {
                if (rigidBody.velocity.magnitude > 6)
                {
                    rigidBody.velocity = rigidBody.velocity * Mathf.Clamp01(1 - Time.fixedDeltaTime * 4);
                } 
            }

        }
        else
        {
            // When dead, drive wheels get a zero-speed motor at full torque, which locks them.
            useMotor = true;
            motor.motorSpeed = 0;
            for (int i = 0; i < wheels.Length; i++)
            {
                if (wheelDrive[i] || horizontal < 0)
                {
                    if (useMotor)
                    {
                        if (is4x4 && i > 0)
                        {
                            GetComponents<WheelJoint2D>()[i].motor = motorFront;
                            GetComponents<WheelJoint2D>()[i].useMotor = useMotor;
                        }
                        else
                        {
                            GetComponents<WheelJoint2D>()[i].motor = motor;
                            GetComponents<WheelJoint2D>()[i].useMotor = useMotor;
                        }
                    }
                    else
                    {
                        GetComponents<WheelJoint2D>()[i].useMotor = false;
                    }
                }
                else
                {
                    GetComponents<WheelJoint2D>()[i].useMotor = false;
                }
                

            }
        }

    }

    /// <summary>
    /// Only acts in the air. Backward input pulls angular velocity toward −frontForce·50
    /// (clockwise) and forward input toward +backForce·50.
    /// </summary>
    public void RotateVehicle()
    {
        if (horizontal < 0)
        {
            if (!grounded)
            {
                if (!grounded)
                {
                    // Example: frontForce 3 targets −150. Each step moves 5·fixedDeltaTime of the
                    // remaining gap, which is 10% at the default 0.02 step.
                    rigidBody.angularVelocity = Mathf.Lerp(rigidBody.angularVelocity, -frontForce * 50, Mathf.Clamp01(Time.fixedDeltaTime * 5));
                }
                else
                {
                    rigidBody.angularVelocity = Mathf.Lerp(rigidBody.angularVelocity, -frontForce * 8, Mathf.Clamp01(Time.fixedDeltaTime * 5));
                }
            }

        }
        else if (horizontal > 0)
        {
            if (!grounded)
            {
                if (!grounded)
                {
                    rigidBody.angularVelocity = Mathf.Lerp(rigidBody.angularVelocity, backForce * 50, Mathf.Clamp01(Time.fixedDeltaTime * 5));
                }
                else
                {
                    rigidBody.angularVelocity = Mathf.Lerp(rigidBody.angularVelocity, backForce * 8, Mathf.Clamp01(Time.fixedDeltaTime * 5));
                }
            }

        }
    }

    /// <summary>
    /// Handles forward press (nonzero) and release (0). The first call of either setter starts fuel
    /// drain and notifies GameHandler.
    /// </summary>
    public void SetForwardAxis(int horizontal)
    {

        if (!firstInput)
        {
            firstInput = true;
            GameHandler._instance.FirstInput();
        }
        

        if (horizontal != 0)
        {
            forwardHolding = true;
        }
        else
        {
            forwardHolding = false;
        }


        if (fuel > 0)
        {
            // Fuel must remain for the axis to change. A press always takes over. A release
            // applies only if forward was active, and it falls back to −1 if backward is still
            // held. Example: hold A, press D gives 1, release D gives −1.
            if (horizontal == 0 && this.horizontal > 0 || this.horizontal == 0 || horizontal > 0)
            {
                this.horizontal = horizontal;
                if (horizontal == 0 && backwardHolding == true)
                    this.horizontal = -1;
            }
               
        }

        // A grounded forward press resets rpm and arms the brake sound for the next backward
        // press.
        if (horizontal > 0 && grounded)
        {
            rpmFloat = 0;
            movedForward = true;
        }
    }

    /// <summary>
    /// Mirror of SetForwardAxis for the backward direction, with the same rules for press, release
    /// and holding the other key.
    /// </summary>
    public void SetBackwardAxis(int horizontal)
    {
        if (!firstInput)
        {
            firstInput = true;
            GameHandler._instance.FirstInput();
        }

        if (horizontal != 0)
        {
            backwardHolding = true;
        }
        else
        {
            backwardHolding = false;
        }

        if (fuel > 0)
        {
            if (horizontal == 0 && this.horizontal < 0 || this.horizontal == 0 || horizontal < 0)
            {
                this.horizontal = horizontal;
                if (horizontal == 0 && forwardHolding == true)
                    this.horizontal = 1;
            } 
        }

        // The brake sound plays only once per switch from forward to backward, and only when all
        // wheels are on the ground.
        if (horizontal < 0 && movedForward && fullyGrounded)
        {
            rpmFloat = 0;
            GameHandler._instance.PlayBrakeSound();

            movedForward = false;
        }
    }

    /// <summary>
    /// Called on a fatal contact with the ground. The alive part runs once per life. The crash
    /// visuals are guarded separately by crashed, so they also run when the car is already dead
    /// from fuel.
    /// </summary>
    public void DeathCollision()
    {
        if (alive)
        {
            // A speed of 9 makes the pitch fall nine times faster than when out of fuel.
            engineDyingSpeed = 9;
            StartCoroutine("EngineDyingModifierUpdate");

            if (GameHandler._instance.audioSources.transform.GetChild(18).GetComponent<AudioSource>().isPlaying)
            {
                GameHandler._instance.audioSources.transform.GetChild(17).GetComponent<AudioSource>().Play();
                StartCoroutine(StopPondLoop(0.4f));
            }

            if (GameHandler._instance.audioSources.transform.GetChild(15).GetComponent<AudioSource>().isPlaying)
            {
                GameHandler._instance.audioSources.transform.GetChild(15).GetComponent<AudioSource>().Stop();
            }


            GameHandler._instance.levelCrashedMenu(2);
            alive = false;
        }
        // Swaps to the wrecked visuals by child index. Cars 1 and 4 use children 7 and 8, the
        // others use children 2–5, 9 and 10. Car 10 keeps its own crash sprite colour.
        if (!crashed)
        {
            crashed = true;

            GameHandler._instance.PlayCrashSound();

            // Also spawns the glass shatter effect at the child named Rooftop, which must exist.
            if(DataManager.player.SelectedCar != 1 && DataManager.player.SelectedCar != 4)
            {
                transform.GetChild(2).gameObject.SetActive(false);
                transform.GetChild(3).gameObject.SetActive(false);

                transform.GetChild(4).gameObject.SetActive(true);
                if (DataManager.player.SelectedCar != 10)
                {
                    transform.GetChild(4).GetComponent<SpriteRenderer>().color = stageColor;
                }
                transform.GetChild(5).gameObject.SetActive(true);
                transform.GetChild(9).gameObject.SetActive(false);
                transform.GetChild(10).gameObject.SetActive(true);

                Instantiate(PrefabManager.Instance.glassShatterPrefab, transform.FindChild("Rooftop").transform.position, Quaternion.identity);
            }
            else if (DataManager.player.SelectedCar == 1 || DataManager.player.SelectedCar == 4)
            {
                transform.GetChild(7).gameObject.SetActive(false);
                transform.GetChild(8).gameObject.SetActive(true);
            }

        }
    }

    /// <summary>
    /// Same as DeathCollision, but with crash code 3 and no pond-sound handling. Everything here,
    /// including the visuals, runs only while alive.
    /// </summary>
    public void DeathCollisionRock()
    {
        if (alive)
        {
            engineDyingSpeed = 9;
            StartCoroutine("EngineDyingModifierUpdate");

            GameHandler._instance.levelCrashedMenu(3);
            alive = false;
            GameHandler._instance.PlayCrashSound();

            if (DataManager.player.SelectedCar != 1 && DataManager.player.SelectedCar != 4)
            {
                transform.GetChild(2).gameObject.SetActive(false);
                transform.GetChild(3).gameObject.SetActive(false);

                transform.GetChild(4).gameObject.SetActive(true);
                if (DataManager.player.SelectedCar != 10)
                {
                    transform.GetChild(4).GetComponent<SpriteRenderer>().color = stageColor;
                }
                transform.GetChild(5).gameObject.SetActive(true);
                transform.GetChild(9).gameObject.SetActive(false);
                transform.GetChild(10).gameObject.SetActive(true);

                Instantiate(PrefabManager.Instance.glassShatterPrefab, transform.FindChild("Rooftop").transform.position, Quaternion.identity);

            }
            else if (DataManager.player.SelectedCar == 1 || DataManager.player.SelectedCar == 4)
            {
                transform.GetChild(7).gameObject.SetActive(false);
                transform.GetChild(8).gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Enemy-tagged triggers kill with the rock variant. Other triggers kill only when their layer
    /// is in whatIsGround. Example: layer 8 tests bit 1&lt;&lt;8 = 256 of the mask.
    /// </summary>
    void OnTriggerEnter2D(Collider2D other)
    {
        if (other.tag == "Enemy")
            DeathCollisionRock();
        else if ((whatIsGround.value & 1 << other.gameObject.layer) != 0)
            DeathCollision();
    }

    /// <summary>
    /// Pushes against the current motion with the given force. At zero velocity, normalized is
    /// zero, so no force is applied.
    /// </summary>
    public void DecelerateVehicle(float amount)
    {
        GetComponent<Rigidbody2D>().AddForce(-GetComponent<Rigidbody2D>().velocity.normalized * amount);
    }

    /// <summary>
    /// ResetFuel refills only when fuel is below 95%, but alive and crashed are reset in every
    /// case. The visual toggles mirror the crash swap so the intact car shows again.
    /// </summary>
    public void Respawn()
    {

        ResetFuel();
        alive = true;
        crashed = false;

        if (DataManager.player.SelectedCar != 1 && DataManager.player.SelectedCar != 4)
        {
            transform.GetChild(2).gameObject.SetActive(true);
            transform.GetChild(3).gameObject.SetActive(true);

            transform.GetChild(4).gameObject.SetActive(false);
            if (DataManager.player.SelectedCar != 10)
            {
                transform.GetChild(4).GetComponent<SpriteRenderer>().color = stageColor;
            }
            transform.GetChild(5).gameObject.SetActive(false);
            transform.GetChild(9).gameObject.SetActive(true);
            transform.GetChild(10).gameObject.SetActive(false);

            Instantiate(PrefabManager.Instance.glassShatterPrefab, transform.FindChild("Rooftop").transform.position, Quaternion.identity);
        }
        else if (DataManager.player.SelectedCar == 1 || DataManager.player.SelectedCar == 4)
        {
            transform.GetChild(7).gameObject.SetActive(true);
            transform.GetChild(8).gameObject.SetActive(false);
        }
    }


    public bool GetGrounded()
    {
        return grounded;
    }

    /// <summary>
    /// Car 10 keeps its own sprite colours. Every other car tints the Red_Car_Sprite child found
    /// under the root.
    /// </summary>
    private void ChangeSpriteHue(Color stageColor)
    {
        if (DataManager.player.SelectedCar != 10)
        {
            transform.root.FindChild("Red_Car_Sprite").GetComponent<SpriteRenderer>().color = stageColor;
        }
    }

    /// <summary>
    /// Releases at most one rim per call, and only while x mod 10 is below 3.33. Negative x gives a
    /// negative remainder, which also passes this test.
    /// </summary>
    public void BreakRims()
    {
        int n = 0;
        if (transform.position.x % 10f < 3.33f && !areRimsOff)
        {
            // Picks the rim from the position. Example: x 21.5, y 3 gives 24.5 % 2 = 0.5, which
            // truncates to 0.
            n = (int)Mathf.Abs((transform.position.x + transform.position.y) % wheels.Length);
           
            // A rim is released only once: after this it is no longer kinematic and no longer
            // matches. The rims array must cover every index below wheels.Length.
            if(rims[n] != null && rims[n].transform.GetComponent<Rigidbody2D>().isKinematic == true)
            {
                rims[n].transform.GetComponent<Rigidbody2D>().isKinematic = false;
                StartCoroutine(DelayedRimDeath(n));
            }
            foreach (var rim in rims)
            {
                if(rim != null && rim.transform.GetComponent<Rigidbody2D>().isKinematic == false)
                {
                    areRimsOff = false;
                    break;
                }
            }
                
        }
    }

    /// <summary>
    /// Two seconds after a rim is released, its RimScript is enabled.
    /// </summary>
    IEnumerator DelayedRimDeath(int n)
    {
        yield return new WaitForSeconds(2);
        rims[n].GetComponent<RimScript>().enabled = true;
    }

    /// <summary>
    /// Started only when rimsCanFallOff is set.
    /// </summary>
    IEnumerator RemoveRimDelay()
    {
        yield return new WaitForSeconds(5f);
        rimDelay = false;
    }


    /// <summary>
    /// Each step lowers the modifier by deltaTime·0.05·engineDyingSpeed and then starts itself
    /// again by name, so one StopCoroutine by name ends the chain. Example with 0.02 steps: speed 1
    /// takes about 20 s to reach 0, speed 9 about 2.2 s.
    /// </summary>
    IEnumerator EngineDyingModifierUpdate()
    {
        if(engineDyingModifier > 0)
        {
            engineDyingModifier -= Time.deltaTime * 0.05f * engineDyingSpeed;

            yield return new WaitForFixedUpdate();
            StartCoroutine("EngineDyingModifierUpdate");
        }
        else
        {
            engineDyingModifier = 0;
        }
    }

    /// <summary>
    /// Stops the pond loop after a short delay, so the exit sound plays over its end.
    /// </summary>
    IEnumerator StopPondLoop(float time)
    {
        yield return new WaitForSeconds(time);
        if (GameHandler._instance.audioSources.transform.GetChild(18).GetComponent<AudioSource>().isPlaying)
        {
            GameHandler._instance.audioSources.transform.GetChild(18).GetComponent<AudioSource>().Stop();
        }
    }

    /// <summary>
    /// Read-only view of the smoothed rpm.
    /// </summary>
    public float RpmFloat
    {
        get { return rpmFloat; }
    }
    /// <summary>
    /// Update overwrites this every frame while alive, so a value set from outside lasts only until
    /// the next lerp.
    /// </summary>
    public float SpeedFloat
    {
        get { return speedFloat; }
        set { speedFloat = value; }
    }

    /// <summary>
    /// IsGrounded recomputes both flags each physics step, so values set through these setters last
    /// only until then.
    /// </summary>
    public bool Grounded
    {
        get { return grounded; }
        set { grounded = value; }
    }
    public bool FullyGrounded
    {
        get { return fullyGrounded; }
        set { fullyGrounded = value; }
    }

    /// <summary>
    /// Works only because DelayFuel is started by its name string.
    /// </summary>
    public void StopDelayFuelCoroutine()
    {
        StopCoroutine("DelayFuel");
    }



}
