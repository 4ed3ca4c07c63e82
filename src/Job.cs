/*
 * ThreadFunction adds random steps to InData in round-robin order, and OnFinished logs every
 * element's final value.
 */
using UnityEngine;

public class Job : ThreadedJob {
    public System.Random rnd = new System.Random();
    public float[] InData;

    protected override void ThreadFunction() {
        for (int i = 0; i < 100000000; ++i) {
            // Next(5) yields 0 to 4, so each step is -2 to 2.
            InData[i % InData.Length] += rnd.Next(5) - 2;
        }
    }
    protected override void OnFinished() {
        for(int i=0;i<InData.Length;i++) {
            Debug.Log("Results(" + i + "): " + InData[i]);
        }
    }
}
