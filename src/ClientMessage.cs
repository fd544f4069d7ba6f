/*
 * Sends its fixed Command string to the server whenever the attached button is clicked.
 */
using UnityEngine;
using UnityEngine.UI;

public class ClientMessage : MonoBehaviour
{
    public string Command;

    // Use this for initialization
    void Start()
    {
        GetComponent<Button>().onClick.AddListener(OnClicked);
    }

    void OnClicked()
    {
        ConnectServer.WriteLine(Command);
    }
}
