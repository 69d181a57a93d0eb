/*
 * Lab building with no info panel; each completed recipe adds c_OccupancyCapacity points of
 * research progress.
 */
using UnityEngine;

public class Lab : Building {

    public Lab() {
    }

    public override void ShowInfo() {
        // no info
    }

    public override void OnCompleteRecipe(Job job) {
        base.OnCompleteRecipe(job);

        int knowledgeGained = HabitationManager.c_OccupancyCapacity;
        GameController.MakeProgressOnResearch(knowledgeGained);
    }
}
