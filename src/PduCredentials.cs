/*
 * Reads the PDU user name and password from the PDU_USERNAME and PDU_ENCRYPTED_PASS environment
 * variables when constructed. It throws if either is missing. The password variable is
 * base64-decoded and the bytes are read as UTF-8 text. Both properties can be overwritten
 * afterwards.
 */
using System;
using System.Text;

namespace Intel.SSR.Services.PDU
{
   public class PduCredentials
   {
      #region Class data

      private readonly String userNameSystemVariable = "PDU_USERNAME";
      private readonly String encPasswordSystemVariable = "PDU_ENCRYPTED_PASS";
      private string userName;

      private string encPassword;
      private string password = "";

      #endregion

      #region Constructors

      /// <summary>
      /// Reads the PDU user name and the base64 encoded password from system variables
      /// </summary>
      public PduCredentials()
      {
         String usrName = null;
         String encPass = null;
         // Try to read from system var
         usrName = Environment.GetEnvironmentVariable(userNameSystemVariable);
         // The user name is checked first, so when both variables are missing the message names
         // only PDU_USERNAME.
         if (!String.IsNullOrEmpty(usrName))
         {
            encPass = Environment.GetEnvironmentVariable(encPasswordSystemVariable);
            if (!String.IsNullOrEmpty(encPass))
            {
               userName = usrName;
               encPassword = encPass;
            }
            else
            {
               throw new Exception(string.Format("PDU {0} defined in system variables but {1} is not defined!  ", userNameSystemVariable, encPasswordSystemVariable));
            }
         }
         else
         {
            throw new Exception(string.Format("PDU {0} system variable is not defined!  ", userNameSystemVariable));
         }
         // convert encrypted 64 string to password, decrypt using 64 base
         byte[] dec = Convert.FromBase64String(encPassword);
         // Convert.FromBase64String throws FormatException when the variable is not valid base64,
         // so construction fails.
         password = Encoding.UTF8.GetString(dec);
      }


      #endregion

      #region Properties

      public string UserName
      {
         get { return userName; }
         set { userName = value; }
      }

      public string Password
      {
         get { return password; }
         set { password = value; }
      }
      #endregion
   }
}
