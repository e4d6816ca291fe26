using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Mass-spring rope. Index 0 is the free bottom end carrying the hanging object, and the last index
/// is the anchor. Every loop below relies on that order.
/// </summary>
public class RopeControllerRealistic : MonoBehaviour
{
    public Transform whatTheRopeIsConnectedTo;
    public Transform whatIsHangingFromTheRope;
    public List<RopeSection> allRopeSections = new List<RopeSection>();
    [SerializeField] public float ropeSectionLength = 1;
    public float kRope = 40;
    public float dRope = 2;
    public float aRope = .05f;
    public float mRopeSection = .2f;

    private LineRenderer lineRenderer;

    //The physics tick-rate is changed in edit>project settings>time. The default is 0.02 seconds.
    //So the maximum frame-rate of the physics tick-rate is 1/0.02=50fps. To run the simulation at a higher framerate.
    //we can change the timeStep when updating. If we take the 0.02 tick-rate and divide it by the number or 'sub-steps' we have,
    //that means we can increase the accuracy of the physics with more sub-steps, since the timestep is being decreased.
    //This would overall, mean that its closer to simulating in real time

    private void Start()
    {
        lineRenderer = GetComponent<LineRenderer>();
        Vector3 ropeStartPoint = whatTheRopeIsConnectedTo.position;
        List<Vector3> ropeSectionPositions = new List<Vector3>();
        // Seven sections are always built, from the anchor downward. With ropeSectionLength 1 and
        // the anchor at y=5, they sit at y=5,4,...,-1.
        for (int i = 0; i < 7; i++)
        {
            ropeSectionPositions.Add(ropeStartPoint);
            ropeStartPoint.y -= ropeSectionLength;

        }
        // Reversing the list puts the anchor last and the bottom section first.
        for (int i = ropeSectionPositions.Count - 1; i >= 0; i--)
        {
            allRopeSections.Add(new RopeSection(ropeSectionPositions[i]));
        }
    }
    private void Update()
    {
        DisplayRope();
        DebugRopeLength();
        // Reads indices 0 and 1, so the rope needs at least two sections.
        whatIsHangingFromTheRope.position = allRopeSections[0].pos;
        whatIsHangingFromTheRope.LookAt(allRopeSections[1].pos);

    }
    private void FixedUpdate()
    {
        if (allRopeSections.Count > 0)
        {
            int numberOfSubStepsInFixedUpdate = 1;  //More sub-steps give greater accuracy at the cost of performance
            // With one sub-step this equals fixedDeltaTime. With four, the default 0.02 would
            // become 0.005.
            float timeStep = Time.fixedDeltaTime / numberOfSubStepsInFixedUpdate;
            for (int i = 0; i < numberOfSubStepsInFixedUpdate; i++)
            {
                UpdateRopeSimulation(allRopeSections, timeStep); //Runs in the fixed-update loop, with the time-step divided by the number of sub-steps
            }
        }
    }
    private void DisplayRope()
    {
        float ropeWidth = 0.2f;
        lineRenderer.startWidth = ropeWidth;
        lineRenderer.endWidth = ropeWidth;
        Vector3[] allRopeSectionPositions = new Vector3[allRopeSections.Count];
        for (int i = 0; i < allRopeSections.Count; i++)
        {
            allRopeSectionPositions[i] = allRopeSections[i].pos;
        }
        lineRenderer.positionCount = allRopeSectionPositions.Length;
        lineRenderer.SetPositions(allRopeSectionPositions);
    }
    private void UpdateRopeSimulation(List<RopeSection> allRopeSections, float timeStep)
    {
        //Updates the position of the last rope section (the fixed end) to the position of the object
        //the rope is connected to
        if (!whatTheRopeIsConnectedTo)
        {
            return;
        }
        // The anchor is pinned to the connected object every step. Its velocity is never
        // integrated.
        RopeSection updatedSection = allRopeSections[allRopeSections.Count - 1];
        updatedSection.pos = whatTheRopeIsConnectedTo.position;
        allRopeSections[allRopeSections.Count - 1] = updatedSection;
        //Calculate the rope's acceleration and apply it to the corresponding rope section
        List<Vector3> allRopeAccelerations = CalculateAccelerations(allRopeSections);
        List<RopeSection> predictedRopeSections = new List<RopeSection>();
        for (int i = 0; i < allRopeSections.Count - 1; i++)
        {
            // Predictor step: a plain Euler step from the current state. Position uses the current
            // velocity, not the new one.
            RopeSection posNow = RopeSection.zero;
            posNow.vel = allRopeSections[i].vel + allRopeAccelerations[i] * timeStep;
            posNow.pos = allRopeSections[i].pos + allRopeSections[i].vel * timeStep;
            predictedRopeSections.Add(posNow); //'From here we can calculate where the updated rope-section is going to be at the next tick'
            //We save a list predicted rope section positions
        }
        // The anchor is carried over unchanged so the top spring still acts in the predicted
        // accelerations.
        predictedRopeSections.Add(allRopeSections[allRopeSections.Count - 1]);
        List<Vector3> predictedAccelerations = CalculateAccelerations(predictedRopeSections);
        //The final velocity and position use the average of the current and the predicted values

        List<RopeSection> updatedSectionsOfRope = new List<RopeSection>();
        for (int i = 0; i < allRopeSections.Count - 1; i++)
        {
            RopeSection posEarly = RopeSection.zero;
            // Corrector: averaging the current and predicted slopes gives a Heun (trapezoid) step.
            posEarly.vel = allRopeSections[i].vel + (allRopeAccelerations[i] + predictedAccelerations[i]) * .5f * timeStep;
            posEarly.pos = allRopeSections[i].pos + (allRopeSections[i].vel + predictedRopeSections[i].vel) * .5f * timeStep;
            updatedSectionsOfRope.Add(posEarly);
            //Final Updated Velocity and Position
        }
        updatedSectionsOfRope.Add(allRopeSections[allRopeSections.Count - 1]);

        // Results are written back only after both passes, so every section is advanced from the
        // same starting state.
        for (int i = 0; i < allRopeSections.Count; i++)
        {
            allRopeSections[i] = updatedSectionsOfRope[i];
        }
        //This is where we tell the rope not to 'stretch'
        int steps = 2;  //Can change how many times you apply this function. More times - accurate
        for (int i = 0; i < steps; i++)
        {
            ImplementMaximumStretch(allRopeSections);
        }
    }
    List<Vector3> CalculateAccelerations(List<RopeSection> allRopeSections)
    {
        List<Vector3> allRopeAccelerations = new List<Vector3>();
        List<Vector3> forces = new List<Vector3>();

        for (int i = 0; i < allRopeSections.Count - 1; i++)
        {
            Vector3 vecToNext = allRopeSections[i + 1].pos - allRopeSections[i].pos;
            float distanceToNext = vecToNext.magnitude;
            Vector3 dirToNext = vecToNext.normalized;

            // Hooke's law: with k=40, rest length 1 and distance 1.1, the tension is 4. A negative
            // value pushes the sections apart.
            float springForce = kRope * (distanceToNext - ropeSectionLength);

            // Dotting with the unnormalised vector and then dividing by its length gives the
            // closing speed along the link.
            float relativeVelOfNext = Vector3.Dot(allRopeSections[i + 1].vel - allRopeSections[i].vel, vecToNext);
            float dampingForce = dRope * (relativeVelOfNext / distanceToNext);

            Vector3 totalForceInducedByNext = -(springForce + dampingForce) * dirToNext;
            // The two negations cancel, so a stretched or separating link pulls section i toward
            // section i+1.
            totalForceInducedByNext = -totalForceInducedByNext;
            forces.Add(totalForceInducedByNext);
        }
        for (int i = 0; i < allRopeSections.Count - 1; i++)
        {
            Vector3 massForceFromString = Vector3.zero;
            massForceFromString += forces[i];
            if (i != 0)
            {
                // Section i is pulled up by its own link and pulled back by the link below it,
                // equal and opposite. Section 0 has no link below.
                massForceFromString -= forces[i - 1];
            }

            float speedOfSection = allRopeSections[i].vel.magnitude;
            float dragAmount = aRope * (speedOfSection * speedOfSection);
            // Quadratic drag: with a=0.05 and speed 2, the drag force is 0.2. A zero velocity
            // normalises to zero, so a resting section gets no drag.
            Vector3 dragDirection = dragAmount * (allRopeSections[i].vel.normalized);

            float massActingUpon = mRopeSection;
            if (i == 0)
            {
                // The bottom section also carries the hanging object's mass. That object must have
                // a Rigidbody.
                massActingUpon += whatIsHangingFromTheRope.GetComponent<Rigidbody>().mass;
            }
            // Gravity is scaled by the same mass it is later divided by, so every section falls at
            // 9.81. Mass only weakens the effect of springs and drag.
            Vector3 gravityForce = massActingUpon * new Vector3(0, -9.81f, 0);

            Vector3 acceleration = (massForceFromString + gravityForce - dragDirection) / massActingUpon;
            allRopeAccelerations.Add(acceleration);
        }
        // The anchor gets zero acceleration so this list stays the same length as the section
        // list.
        allRopeAccelerations.Add(Vector3.zero);
        return allRopeAccelerations;
    }

    /// <summary>
    /// Walks from the anchor downward and keeps each link within 0.9 to 1.1 of the rest length by
    /// moving only the lower section. Length 1 and distance 1.3 moves it 0.2 toward the upper one.
    /// Velocities are left unchanged.
    /// </summary>
    private void ImplementMaximumStretch(List<RopeSection> allRopeSections)
    {
        // Prevent over-stretching from the top down
        //We need to consider ALL segments of the rope, not just the last
        float stretchMax = 1.1f;
        float compressionValue = .9f;
        for (int i = allRopeSections.Count - 1; i > 0; i--)
        {
            RopeSection currentRopeSection = allRopeSections[i];
            RopeSection nextRopeSection = allRopeSections[i - 1];
            Vector3 vecFromCurrentToNext = currentRopeSection.pos - nextRopeSection.pos;
            float distanceFromCurrentToNext = vecFromCurrentToNext.magnitude;
            float distanceError = distanceFromCurrentToNext / ropeSectionLength;

            if (distanceError > stretchMax)
            {
                float overExtensionAmount = distanceFromCurrentToNext - (ropeSectionLength * stretchMax);
                Vector3 directionToMoveNext = (currentRopeSection.pos - nextRopeSection.pos).normalized;
                Vector3 finalChange = directionToMoveNext * overExtensionAmount;
                // Because the walk goes top-down, the moved section becomes the upper end of the
                // next link checked.
                MoveSection(finalChange, i - 1);
            }
            else if (distanceError < compressionValue)
            {
                float underCompressionAmount = (ropeSectionLength * compressionValue) - distanceFromCurrentToNext;
                Vector3 directionToMoveNext = (nextRopeSection.pos - currentRopeSection.pos).normalized;
                Vector3 finalChange = directionToMoveNext * underCompressionAmount;
                MoveSection(finalChange, i - 1);
                //However, this would not implicitly take into account the velocity of each individual section of the rope
            }
        }
    }
    private void MoveSection(Vector3 finalChange, int listPos)
    {
        // RopeSection is a struct, so the copy must be written back into the list.
        RopeSection currentSection = allRopeSections[listPos];
        currentSection.pos += finalChange;
        allRopeSections[listPos] = currentSection;
    }
    private void DebugRopeLength()
    {
        //Measures the combined distance between all segments of the rope
        float totalDist = 0f;
        for (int i = 1; i < allRopeSections.Count; i++)
        {
            float dist = (allRopeSections[i].pos - allRopeSections[i - 1].pos).magnitude;
            totalDist += dist;
        }
    }

}
//A struct is a value type. Simple data-container for a section of the rope
[System.Serializable]
public struct RopeSection
{
    public Vector3 pos;
    public Vector3 vel;
    public RopeSection(Vector3 pos)
    {
        this.pos = pos;
        this.vel = Vector3.zero;
    }
    /// <summary>
    /// Zero position and zero velocity. Callers overwrite both fields.
    /// </summary>
    public static readonly RopeSection zero = new RopeSection(Vector3.zero);
}
