/*
 * School building with no behaviour beyond the Building base class.
 */
using UnityEngine;

public class School : Building {

    public School() {
    }
}
