/*
 * Collects a nickname and posts it to a remote score endpoint. The panel opens by itself only when
 * no nickname is stored, and it shows or hides by scaling. SaveNickName hashes the password field
 * with SHA-256 to get a key, then encrypts a "name:...;device_id:..." string and the length of
 * that ciphertext with HighScoreShare.EncryptString. StartSave posts both values as form fields.
 * Only an exact "Success" reply stores the nickname, keeps the button disabled and opens the
 * leaderboard; any other outcome re-enables the button and shows an error.
 */
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class NickName : MonoBehaviour
{
    [SerializeField] private GameObject nickNameInput;
    [SerializeField] private GameObject loader;
    [SerializeField] private Button nickNameButton;
    [SerializeField] private Text responseText;

    private LevelManager levelManager;

    string password = "YOUR_PASSWORD_HERE";
    byte[] iv = new byte[16];

    private void Start()
    {
        levelManager = FindObjectOfType<LevelManager>();

        if (PlayerPrefsManager.GetNickName() == null)
        {
            ShowPanel();
        }
    }

    public void ShowPanel()
    {
        nickNameInput.GetComponent<InputField>().text = PlayerPrefsManager.GetNickName() != null ? PlayerPrefsManager.GetNickName() : string.Empty;
        // Scaling to zero keeps the object active, so a save coroutine started on it keeps running
        // while the panel is hidden.
        transform.localScale = Vector3.one;
    }

    public void HidePanel()
    {
        transform.localScale = Vector3.zero;
    }

    public void SaveNickName()
    {
        loader.SetActive(true);
        nickNameButton.interactable = false;

        SHA256 sha256 = SHA256Managed.Create();
        byte[] key = sha256.ComputeHash(Encoding.ASCII.GetBytes(password));

        string unEncrypted = "name:" + nickNameInput.GetComponent<InputField>().text + ";device_id:" + SystemInfo.deviceUniqueIdentifier;
        string dataToSend = HighScoreShare.EncryptString(unEncrypted, key, iv);
        // The length sent is that of the encrypted string, not of the plain text, and it is
        // encrypted with the same key and iv.
        string lengthToSend = HighScoreShare.EncryptString(dataToSend.Length.ToString(), key, iv);

        StartCoroutine(StartSave(dataToSend, lengthToSend));
    }

    IEnumerator StartSave(string encryptedData, string encryptedLength)
    {
        WWWForm form = new WWWForm();
        form.AddField("fireball_high_data", encryptedData);
        form.AddField("fireball_high_value", encryptedLength);

        using var www = UnityEngine.Networking.UnityWebRequest.Post("https://www.scores.example/fireball/nickname", form);
        www.SetRequestHeader("Unity-Nick-Name", "NickName");

        yield return www.SendWebRequest();

        // isNetworkError covers failed connections only. An HTTP error status goes to the else
        // branch and fails there, because its body is not "Success".
        if (www.isNetworkError)
        {
            loader.SetActive(false);
            responseText.text = "A problem accuried! Please try again and check your internet connection!";
            responseText.enabled = true;

            nickNameButton.interactable = true;
        }
        else
        {
            byte[] bytes = www.downloadHandler.data;

            string result = string.Empty;

            foreach (byte b in bytes)
                result += (char)b;


            // The comparison is exact and case-sensitive, so a reply with a trailing newline
            // counts as a failure.
            if (result == "Success") // Success
            {
                PlayerPrefsManager.SetNickName(nickNameInput.GetComponent<InputField>().text);
                nickNameButton.interactable = false; //Impossible to update nickname!

                loader.SetActive(false);
                responseText.text = "Success! Your nickname has been saved!";
                responseText.enabled = true;

                levelManager.LoadLeaderboard();
            }
            else
            {
                loader.SetActive(false);
                responseText.text = "A problem accuried! Please try again and check your internet connection!";
                responseText.enabled = true;

                nickNameButton.interactable = true;
            }
        }
    }
}
