/*
 * Saves the finished tutorial sequences and, as two parallel arrays, the key and value of each
 * finishedTutorialSeqStep entry.
 */
using Evrivik.RCTM.DataManager;

public class TutorialSaveData : SaveData<TutorialManager,TutorialSaveData> 
{
    public int[] finishedTutorialSeq;

    /// <summary>
    /// seq[i] pairs with step[i]; both come from entry i of finishedTutorialSeqStep.
    /// </summary>
    public int[] seq;
    public int[] step;

    public TutorialSaveData() 
    {
    }

    public override string SAVE_PATH
    {
        get { return SaveManager.FILENAME_TUTORIAL; }
    }

    public override bool SaveToPlayfab
    {
        get { return true; }
    }

    protected override TutorialSaveData CompileSaveData(TutorialManager tutorialToSave)
    {
        // When the source is null, the previous array stays.
        if (tutorialToSave.finishedTutorialSeq != null)
            finishedTutorialSeq = tutorialToSave.finishedTutorialSeq.ToArray();

        System.Collections.Generic.List<int> listSeq = new System.Collections.Generic.List<int>();
        System.Collections.Generic.List<int> listStep = new System.Collections.Generic.List<int>();
        for (int i = 0, m = tutorialToSave.finishedTutorialSeqStep.Count; i < m; i++)
        {
            listSeq.Add(tutorialToSave.finishedTutorialSeqStep[i].Key);
            listStep.Add(tutorialToSave.finishedTutorialSeqStep[i].Value);
        }

        seq = listSeq.ToArray();
        step = listStep.ToArray();
        
        return this;
    }
}
