using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

internal sealed class UeiRecipeLink
{
    public int RecipeIndex;
    public UeiRecipeRelation Relation;
    public bool Visible;
    public bool HasMadeBefore;

    /// <summary>
    /// Resolved against the current list on every read. Null when the list is missing or the index
    /// is out of range.
    /// </summary>
    public Recipe Recipe
    {
        get
        {
            return Recipes.recipes == null
                || RecipeIndex < 0
                || RecipeIndex >= Recipes.recipes.Count
                ? null
                : Recipes.recipes[RecipeIndex];
        }
    }
}

internal enum UeiRecipeRelation
{
    /// <summary>The recipe makes the entry.</summary>
    Makes,
    /// <summary>The recipe uses the entry as an ingredient.</summary>
    Uses
}
