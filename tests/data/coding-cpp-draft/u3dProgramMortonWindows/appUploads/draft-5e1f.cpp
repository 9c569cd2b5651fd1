#include <iostream>
// saved on Monday
int main() { int a, b; std::cin >> a >> b; std::cout << a + b << std::endl; }
