/*
 * Fills this response from a WebRequestResponse by reading the error code, message and payload out
 * of its JSON body, accepting both lower-case and camel-case key spellings.
 */
using LitJson;

namespace Scripts.Hotfix {
    public class ViewRequestResponse : RequestResponse {
        public void From(WebRequestResponse response) {
            errorCode = 0;
            errorMessage = string.Empty;

            if (response.data != null) {
                var data = response.data;
                if (data.ContainsKey("errcode")) {
                    errorCode = (int)data["errcode"];
                } else if (data.ContainsKey("errCode")) {
                    errorCode = (int)data["errCode"];
                }

                if (data.ContainsKey("errmsg")) {
                    errorMessage = (string)data["errmsg"];
                } else if (data.ContainsKey("errMsg")) {
                    errorMessage = (string)data["errMsg"];
                }

                // Without a data key, the field keeps whatever value it held before, since From
                // never resets it.
                if (data.ContainsKey("data")) {
                    this.data = data["data"];
                }
            }
        }
    }
}
