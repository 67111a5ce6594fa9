namespace Dorlenia.HTTP{public abstract class GenericHTTPResponse{public bool succesfull;public int status_code;public string error_message;public float percentage;} }
