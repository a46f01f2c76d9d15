/* Stand-in for the maker's licence key library, which can't be had. It always refuses:
   no key is ever generated, so no stored key matches, and no options are read from a key. */
void generateKeyCode(char *keycode, const char *serial, const char *option, unsigned int c_type)
{
	keycode[0] = '\0';
}

void getOptionsFromKeyCode(char *option, const char *keycode)
{
	option[0] = '\0';
}
